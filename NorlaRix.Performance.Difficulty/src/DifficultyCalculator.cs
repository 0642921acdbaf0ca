/*
 * Rates a beatmap by how dense its notes are and by how widely note speed and position vary, then
 * combines the two with fixed linear coefficients into one score that is never below zero.
 * CalculateDifficulty copies the beatmap's hit objects and measures the whole map. It then slices
 * the map's time span into 60 equal segments and repeats the density and spread measures for each
 * segment. The per-segment values are returned with the overall score in
 * DifficultyCalculatorResult.
 */
using System.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Performance.Difficulty.Skills;
using NorlaRix.Common.Beatmaps.Enums.Notes;

namespace NorlaRix.Performance.Difficulty;



public class DifficultyCalculator
{
    /// <summary>
    /// These are the weights of difficulty = STRAIN_COEFF * density + READING_COEFF * readingBase +
    /// BASE_COEFF, and the result is floored at zero.
    /// </summary>
    private const double STRAIN_COEFF = 0.71105158;
    private const double READING_COEFF = 1.83825106;
    private const double BASE_COEFF = -1.55255648;

    /// <summary>
    /// Computes the population standard deviation, dividing by the count rather than by the count
    /// minus one. An empty input returns 0 so that Average is never called on an empty array, which
    /// would throw.
    /// </summary>
    private static double StandardDeviation(IEnumerable<double> values)
    {
        var valArray = values.ToArray();
        if (valArray.Length == 0)
        {
            return 0;
        }

        var mean = valArray.Average();
        var sumOfSquaresOfDifferences = valArray.Sum(val => (val - mean) * (val - mean));
        return Math.Sqrt(sumOfSquaresOfDifferences / valArray.Length);
    }


    public DifficultyCalculatorResult CalculateDifficulty(CommonBeatmap beatmap)
    {
        // With no objects there is no time span to measure, so this returns zero with empty lists
        // instead of the 60 entries each that every other map gets.
        if (beatmap.HitObjects.Count == 0)
        {
            return new DifficultyCalculatorResult(0, [], []);
        }

        var hitObjects = beatmap.HitObjects.Select(h => new HitObject()
        {
            StartTime = h.StartTime,
            Length = h.Length,
            Position = h.Position,
            Type = h.Type,
            Direction = h.Direction,
            Speed = h.Speed,
        }).ToList();
        // Start comes from the first object in list order, while end comes from whichever object
        // finishes last once its length is added.
        var start = hitObjects.First().StartTime;
        var end = hitObjects.Max(n => n.StartTime + n.Length);

        // Converts the span to seconds and floors it at one second, so a map that occupies a
        // single instant does not divide by zero.
        var songLength = Math.Max(1, (end - start) / 1000.0);

        var longNotes = hitObjects.Where(n => n.Type == NoteType.LongNote).ToList();

        // Counts objects whose start falls inside any long note's span, with both ends inclusive,
        // so each long note also counts itself.
        var notesInLongNotes =
            hitObjects.Count(n => longNotes.Any(l => (l.StartTime <= n.StartTime) && (n.StartTime <= l.StartTime + l.Length)));

        // Objects per second plus covered objects per second. For example, 120 objects over 60 s
        // with 30 covered gives 2 + 0.5 = 2.5.
        var noteDensity = (hitObjects.Count / songLength) + (notesInLongNotes / songLength);


        var speedDeviation = StandardDeviation(hitObjects.Select(n => (double)n.Speed));
        var positionDeviation = StandardDeviation(hitObjects.Select(n => (double)n.Position));

        // Speed spread counts twice as much as position spread, and both use the numeric values of
        // the fields.
        var readingBase = speedDeviation * 2 + positionDeviation;

        // Continuing the example with density 2.5 and readingBase 0.5: 0.711 * 2.5 + 1.838 * 0.5 -
        // 1.553 gives about 1.144.
        var difficulty = Math.Max(0, (STRAIN_COEFF * noteDensity) + (READING_COEFF * readingBase) + BASE_COEFF);

        var segmentLength = (end - start) / 60.0;

        List<double> strainArray = [];
        List<double> readingArray = [];

        // Each segment is half-open, [segStart, segEnd), on StartTime, and adds exactly one entry
        // to both lists; an empty segment adds 0 to each.
        for (int b = 0; b < 60; b++)
        {
            var segStart = start + (b * segmentLength);
            var segEnd = segStart + segmentLength;

            var hitObjectsInSegment =
                hitObjects.Where(n => n.StartTime >= segStart && n.StartTime < segEnd).ToList();
            if (hitObjectsInSegment.Count == 0)
            {
                strainArray.Add(0);
                readingArray.Add(0);
                continue;
            }

            var segmentNotesInLongNotes =
                hitObjectsInSegment.Count(n => longNotes.Any(l => (l.StartTime <= n.StartTime) && (n.StartTime <= l.StartTime + l.Length)));
            // Uses the same per-second measures as the whole-map density, but over the segment's
            // length and without the one-second floor.
            var segmentDensity = (hitObjectsInSegment.Count / (segmentLength / 1000.0));
            strainArray.Add(segmentDensity + (segmentNotesInLongNotes / (segmentLength / 1000)));


            var segmentSpeedDeviation = StandardDeviation(hitObjectsInSegment.Select(n => (double)n.Speed));
            var segmentPositionDeviation = StandardDeviation(hitObjectsInSegment.Select(n => (double)n.Position));

            readingArray.Add((segmentSpeedDeviation * 2) + segmentPositionDeviation);
        }

        return new DifficultyCalculatorResult(difficulty, strainArray, readingArray);
    }
}

/// <summary>
/// Holds the overall score plus the per-segment strain and reading series, which have 60 entries
/// each or are empty.
/// </summary>
public class DifficultyCalculatorResult
{
    public double Difficulty { get; }
    public List<double> Strain { get; }
    public List<double> Reading { get; }

    public DifficultyCalculatorResult(double difficulty, List<double> strain, List<double> reading)
    {
        Difficulty = difficulty;
        Strain = strain;
        Reading = reading;
    }


}
