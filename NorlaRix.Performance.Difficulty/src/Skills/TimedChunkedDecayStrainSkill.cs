/*
 * Scales each chunk's strain by DecayBase raised to the chunk's average start time in seconds, so
 * later chunks are weighted differently from earlier ones.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

using System;
using System.Collections.Generic;
using System.Linq;

internal abstract class TimedChunkedDecayStrainSkill : TimedChunkedStrainSkill
{
    protected TimedChunkedDecayStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    public abstract double DecayBase { get; }

    public double CurrentStrain { get; set; }

    public abstract double CalculateStrain(List<HitObject> chunk);

    private double ApplyDecay(double time)
    {
        // With DecayBase 0.9 and time 2000, this gives 0.9 squared, which is 0.81.
        return Math.Pow(DecayBase, time / 1000);
    }

    public override double CalculateChunkStrain(List<HitObject> chunk)
    {
        double averageTime = chunk.Select(x => x.StartTime).Average();
        return CalculateStrain(chunk) * ApplyDecay(averageTime);
    }
}
