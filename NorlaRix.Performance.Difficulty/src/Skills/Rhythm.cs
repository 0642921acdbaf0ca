/*
 * Scores rhythm irregularity inside time-split chunks. For each pair of consecutive notes it
 * measures the span from the first note's start to the second note's end. It then returns the
 * coefficient of variation of those spans multiplied by how many there are. Because DecayBase is
 * 1, the chunk decay factor is always 1.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

class Rhythm : TimedChunkedDecayStrainSkill
{
    public override double DecayBase => 1;
    public override double DecayWeight => 0.9;
    public override double SkillMultiplier => 1;
    public override double Weight => 0.015;
    public override int SplitTime => 5000;

    public Rhythm(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    public override double CalculateStrain(List<HitObject> chunk)
    {
        var gaps = chunk.SkipLast(1).Zip(chunk.Skip(1))
            .Select(x => (double)x.Item2.StartTime + x.Item2.Length - x.Item1.StartTime);

        // With fewer than two spans there is no variation to measure, and this check also avoids
        // averaging an empty sequence.
        if (gaps.Count() < 2)
        {
            return 0;
        }

        // For example, spans of 100 and 300 have a mean of 200 and a deviation of 100, so the
        // result is 0.5 * 2 = 1.
        return gaps.StandardDeviation() / gaps.Average() * gaps.Count();
    }
}

public static class RhythmListExtensions
{
    /// <summary>
    /// Pairs items until either sequence runs out, yielding the tuples whose Item1 and Item2
    /// CalculateStrain reads.
    /// </summary>
    public static IEnumerable<(T1, T2)> Zip<T1, T2>(
        this IEnumerable<T1> t1,
        IEnumerable<T2> t2
    )
    {
        using var iter1 = t1.GetEnumerator();
        using var iter2 = t2.GetEnumerator();
        while (iter1.MoveNext() && iter2.MoveNext())
        {
            yield return (iter1.Current, iter2.Current);
        }
    }

    /// <summary>
    /// Computes the population deviation and enumerates the values twice.
    /// </summary>
    public static double StandardDeviation(this IEnumerable<double> values)
    {
        double avg = values.Average();
        return Math.Sqrt(values.Average(v => Math.Pow(v - avg, 2)));
    }
}
