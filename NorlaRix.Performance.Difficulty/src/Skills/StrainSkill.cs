/*
 * Turns a time-ordered stream of hit objects into per-section strain peaks and then into one
 * difficulty value. Each ProcessNote call closes every section of SectionLength milliseconds that
 * the object has passed, stores its peak, and seeds the next section from CalculateInitialStrain.
 * GetDifficultyValue combines the stored peaks with the still-open one.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

using System;
using System.Collections.Generic;
using System.Linq;

internal abstract class StrainSkill : Skill
{
    protected StrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    public virtual int SectionLength { get; } = 500;

    public List<double> Strains { get; } = new();

    public abstract double DecayWeight { get; }

    public double SectionPeak { get; set; }

    public double SectionEnd { get; set; }

    public abstract double CalculateInitialStrain(double time, HitObject hitObject);

    public abstract double CalculateStrain(HitObject hitObject);

    public override void ProcessNote(HitObject hitObject)
    {
        // The first object doesn't generate a strain, so we begin with an incremented section end
        if (HitObjects.IndexOf(hitObject) == 0)
            SectionEnd = Math.Ceiling(hitObject.StartTime / (double)SectionLength) * SectionLength;

        // An object can jump several sections, and each one passed still records a peak.
        while (hitObject.StartTime > SectionEnd)
        {
            Strains.Add(SectionPeak);
            SectionPeak = CalculateInitialStrain(SectionEnd, hitObject);
            SectionEnd += SectionLength;
        }

        SectionPeak = Math.Max(CalculateStrain(hitObject), SectionPeak);
    }

    public IEnumerable<double> GetCurrentPeaks()
    {
        return Strains.Append(SectionPeak);
    }

    public override double GetDifficultyValue()
    {
        double difficulty = 0;
        double weight = 1;

        IEnumerable<double> peaks = GetCurrentPeaks();

        List<double> positivePeaks = new List<double>();

        foreach (var v in peaks)
        {
            if (v > 0)
                positivePeaks.Add(v);
        }

        // The highest peak counts fully and each next one is scaled by another DecayWeight, so
        // peaks 10 and 8 with 0.9 give 17.2, which is then multiplied by Weight.
        foreach (double strain in positivePeaks.OrderByDescending(d => d))
        {
            difficulty += strain * weight;
            weight *= DecayWeight;
        }

        return difficulty * Weight;
    }
}
