/*
 * Groups notes into chunks by lane and fixed time window, then orders the chunks by average start
 * time. Left and right notes are bucketed separately into windows of SplitTime, so a window with
 * notes in both lanes yields two chunks, and notes in other positions are left out.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;

namespace NorlaRix.Performance.Difficulty.Skills;

using NorlaRix.Common.Beatmaps.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Beatmaps.Migrations._1;

internal abstract class TimedChunkedStrainSkill : ChunkedStrainSkill
{
    protected TimedChunkedStrainSkill(List<HitObject> hitObjects) : base(hitObjects)
    {
    }

    public abstract int SplitTime { get; }

    public override int ChunkSize => 0;

    public override void ChunkNotes()
    {
        DefaultList<List<HitObject>> leftSplits = new(() => new List<HitObject>());
        DefaultList<List<HitObject>> rightSplits = new(() => new List<HitObject>());

        List<HitObject> leftNotes = HitObjects.FindAll(x => x.Position == NotePosition.Left);
        List<HitObject> rightNotes = HitObjects.FindAll(x => x.Position == NotePosition.Right);

        List<Tuple<List<HitObject>, DefaultList<List<HitObject>>>> splits = new()
        {
            new Tuple<List<HitObject>, DefaultList<List<HitObject>>>(leftNotes, leftSplits),
            new Tuple<List<HitObject>, DefaultList<List<HitObject>>>(rightNotes, rightSplits)
        };

        foreach (var (notes, laneSplits) in splits)
        {
            foreach (var hitObject in notes)
            {
                // Integer division picks the window: StartTime 2500 with SplitTime 1000 gives
                // index 2, and the DefaultList indexer creates empty lists for any missing windows
                // up to it.
                int splitIndex = hitObject.StartTime / SplitTime;

                laneSplits[splitIndex].Add(hitObject);
            }
        }

        this.HitObjectChunks = leftSplits.Concat(rightSplits).ToList();

        this.HitObjectChunks.Sort(delegate(List<HitObject> x, List<HitObject> y)
        {
            IEnumerable<int> startTimesX = x.Select(a => a.StartTime);

            IEnumerable<int> startTimesY = y.Select(b => b.StartTime);

            double avgX = 0;

            // Chunks with fewer than two notes keep an average of 0, and the int division
            // truncates, so 1000 and 1001 average to 1000.
            if (x.Count >= 2)
            {
                avgX = startTimesX.Sum() / startTimesX.Count();
            }

            double avgY = 0;

            if (y.Count >= 2)
            {
                avgY = startTimesY.Sum() / startTimesY.Count();
            }

            // List.Sort is unstable, so chunks with equal averages may end up in either order.
            return avgX.CompareTo(avgY);
        });
    }
}
