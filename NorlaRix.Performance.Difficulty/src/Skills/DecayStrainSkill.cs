/*
 * Keeps a running strain that decays exponentially with the time between consecutive hit objects
 * and grows by each object's Calculate value times SkillMultiplier. The previous object is found
 * by its position in HitObjects, so objects must be fed in list order for the decay gaps to be
 * correct.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal abstract class DecayStrainSkill : StrainSkill
{
    public abstract double DecayBase { get; }
    public double CurrentStrain { get; set; }

    protected DecayStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    private double ApplyDecay(double time)
    {
        return Math.Pow(DecayBase, time / 1000);
    }

    public override double CalculateStrain(HitObject hitObject)
    {
        var index = HitObjects.IndexOf(hitObject);

        if (index > 0)
        {
            var lastHitObject = HitObjects[index - 1];
            // For example, DecayBase 0.4 and a gap of 500 multiply the strain by 0.4^0.5, about
            // 0.63, before the new value is added.
            CurrentStrain *= ApplyDecay(hitObject.StartTime - lastHitObject.StartTime);
        }

        CurrentStrain += Calculate(hitObject) * SkillMultiplier;

        return CurrentStrain;
    }

    /// <summary>
    /// Returns the current strain decayed to the given time, measured from the previous object's
    /// start, without changing the strain. For the first object, or one not in the list, the
    /// object's own start is used instead.
    /// </summary>
    public override double CalculateInitialStrain(double time, HitObject hitObject)
    {
        var index = HitObjects.IndexOf(hitObject);
        HitObject lastHitObject = hitObject;

        if (index > 0)
        {
            lastHitObject = HitObjects[index - 1];
        }

        return CurrentStrain * ApplyDecay(time - lastHitObject.StartTime);
    }

    public abstract double Calculate(HitObject hitObject);
}
