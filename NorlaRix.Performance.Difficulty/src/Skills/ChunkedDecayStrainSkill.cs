/*
 * Scales each chunk's strain by DecayBase raised to the chunk's mean start time divided by 1000.
 * For example, DecayBase 0.5 and a mean of 2000 give 0.25. Subclasses supply the undecayed
 * CalculateStrain.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal abstract class ChunkedDecayStrainSkill : ChunkedStrainSkill
{
    public double CurrentStrain { get; set; }
    public abstract double DecayBase { get; }

    protected ChunkedDecayStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    private double ApplyDecay(double time)
    {
        return Math.Pow(DecayBase, time / 1000);
    }

    public override double CalculateChunkStrain(List<HitObject> chunk)
    {
        var avg = chunk.Select(x => x.StartTime).Average();
        return CalculateStrain(chunk) * ApplyDecay(avg);
    }

    public abstract double CalculateStrain(List<HitObject> chunk);
}
