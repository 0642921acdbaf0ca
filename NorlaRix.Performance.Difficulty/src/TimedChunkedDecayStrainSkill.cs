/*
 * Chunks each lane by time instead of by note count, passing SplitTime to ChunkNotesByTime, and
 * Top-lane chunks still come before Bottom-lane ones. ChunkSize is -1 and is not read by this
 * ChunkNotes.
 */
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal abstract class TimedChunkedDecayStrainSkill : ChunkedDecayStrainSkill
{
    public override int ChunkSize => -1;
    public abstract int SplitTime { get; }

    protected TimedChunkedDecayStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    public override void ChunkNotes()
    {
        var lane0Notes = HitObjects.FindAll(x => x.Position == Common.Beatmaps.Enums.Notes.NotePosition.Top);
        var lane1Notes = HitObjects.FindAll(x => x.Position == Common.Beatmaps.Enums.Notes.NotePosition.Bottom);

        var cc = this.ChunkNotesByTime(lane0Notes, SplitTime)
            .Concat(this.ChunkNotesByTime(lane1Notes, SplitTime))
            .ToList();
        this.HitObjectChunks = cc;
    }
}
