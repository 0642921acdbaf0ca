/*
 * Base class for difficulty skills that keeps the hit object list it was given. The default
 * Process feeds each object to ProcessNote in list order before GetDifficultyValue is read.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;
internal abstract class Skill
{
    public abstract double SkillMultiplier { get; }
    public abstract double Weight { get; }
    public List<HitObject> HitObjects { get; }

    public Skill(List<HitObject> hitObjects)
    {
        HitObjects = hitObjects;
    }

    public virtual void Process()
    {
        foreach (var hitObject in HitObjects)
        {
            ProcessNote(hitObject);
        }
    }

    public abstract void ProcessNote(HitObject hitObject);
    public abstract double GetDifficultyValue();
}
