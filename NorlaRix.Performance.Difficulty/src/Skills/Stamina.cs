/*
 * Rates stamina by cycling notes across four keys: Top notes alternate between keys 0 and 1, and
 * Bottom notes between keys 2 and 3. Each key measures the gap since its own previous hit, so a
 * note is compared with the note two back in its lane. The value then feeds the decaying strain in
 * DecayStrainSkill.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal class Stamina : DecayStrainSkill
{
    public List<SingleKey> Keys { get; set; } =
        [new SingleKey(), new SingleKey(), new SingleKey(), new SingleKey()];

    public int NextTopKey { get; set; } = 0;
    public int NextBottomKey { get; set; } = 2;

    public override double DecayBase => 0.4;
    public override double DecayWeight => 0.9;
    public override double SkillMultiplier => 1;
    public override double Weight => 0.025;

    public Stamina(List<HitObject> hitObjects) : base(hitObjects)
    {
        
    }

    public override double Calculate(HitObject hitObject)
    {
        var pos = hitObject.Position;

        int keyIndex = -1;

        if (pos == NotePosition.Top)
        {
            keyIndex = this.NextTopKey;
        }
        else if (pos == NotePosition.Bottom)
        {
            keyIndex = this.NextBottomKey;
        }

        // Notes in neither lane score 0 and do not advance any key.
        if (keyIndex == -1)
        {
            return 0;
        }

        // For example, Top notes at 0, 200 and 400: keys 0 and 1 each return 0 on first use, then
        // key 0 sees a gap of 400 and returns 0.52.
        var value = Keys[keyIndex].StrainValue(hitObject);

        if (pos == NotePosition.Top)
        {
            this.NextTopKey = this.NextTopKey == 0 ? 1 : 0;
            return value;
        }

        if (pos == NotePosition.Bottom)
        {
            this.NextBottomKey = this.NextBottomKey == 3 ? 2 : 3;
        }

        return value;
    }
}
