/*
 * Base class for skills that score groups of notes instead of single notes. Process first splits
 * the Top-lane and Bottom-lane notes into chunks, then stores one strain per non-empty chunk in
 * Strains. GetDifficultyValue folds those strains into a decaying weighted sum. ChunkNotes must
 * run before any chunk is processed, and Process calls it first.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Performance.Difficulty.Skills;

internal abstract class ChunkedStrainSkill : Skill
{
    public abstract double DecayWeight { get; }
    public List<double> Strains { get; set; } = [];
    public abstract int ChunkSize { get; }
    public List<List<HitObject>> HitObjectChunks { get; set; } = [];

    protected ChunkedStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    /// <summary>
    /// Notes in any position other than Top or Bottom land in no chunk, and all Top chunks come
    /// before all Bottom chunks.
    /// </summary>
    public virtual void ChunkNotes()
    {
        var lane0Notes = HitObjects.FindAll(x => x.Position == NotePosition.Top);
        var lane1Notes = HitObjects.FindAll(x => x.Position == NotePosition.Bottom);

        this.HitObjectChunks = lane0Notes.Chunk(this.ChunkSize)
            .Concat(lane1Notes.Chunk(this.ChunkSize))
            .ToList();
    }

    /// <summary>
    /// Chunked skills work only through Process, so per-note processing is rejected.
    /// </summary>
    public override void ProcessNote(HitObject hitObject)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Each call appends to Strains without clearing it first.
    /// </summary>
    public override void Process()
    {
        ChunkNotes();
        foreach (var chunk in HitObjectChunks)
        {
            ProcessChunk(chunk);
        }
    }

    public void ProcessChunk(List<HitObject> chunk)
    {
        if (chunk.Count == 0)
        {
            return;
        }
        var strain = CalculateChunkStrain(chunk);
        this.Strains.Add(strain);
    }

    /// <summary>
    /// Positive strains, sorted from high to low, get weights 1, DecayWeight, DecayWeight², and so
    /// on. For example, strains 3 and 2 with DecayWeight 0.9 give 3 + 1.8 = 4.8, which is then
    /// scaled by Weight.
    /// </summary>
    public override double GetDifficultyValue()
    {
        double difficulty = 0;
        double weight = 1;

        var sortedStrains = Strains.Where(p => p > 0).OrderByDescending(d => d);

        foreach (double strain in sortedStrains)
        {
            difficulty += strain * weight;
            weight *= DecayWeight;
        }

        return difficulty * Weight;
    }


    public abstract double CalculateChunkStrain(List<HitObject> chunk);
}
