using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;

namespace NorlaRix.Game.Utils;

/// <summary>
/// Beat maths of the editor on a map's BPM changes. A beat of a section falls at its start time
/// plus whole beat lengths, counted forwards and backwards.
/// </summary>
public static class EditorExtensions
{
    /// <summary>
    /// The BPM change in effect at a time: the last one starting at or before it. Before the first
    /// change the first one applies; a map without any gets 60 BPM in 4 from 0.
    /// </summary>
    public static BPMChange GetBPMChangeAt(this IEnumerable<BPMChange> bpmChanges, double time)
    {
        var changes = bpmChanges.ToArray();

        return changes.FindNearestBefore(s => s.StartTime, time)
               ?? changes.FirstOrDefault()
               ?? new BPMChange { StartTime = 0, BPM = 60, BeatDivisor = 4 };
    }

    /// <summary>
    /// Index of the beat the time falls in, counted from the section's start (negative before it).
    /// </summary>
    public static int GetBeatIndex(this BPMChange bpmChange, double time)
        => (int)Math.Floor((time - bpmChange.StartTime) / beatLength(bpmChange));

    /// <summary>
    /// Fraction of the current sub-beat elapsed at the time, from 0 up to but not including 1,
    /// with the beat cut into subDivision equal parts.
    /// </summary>
    public static float GetAdvancement(this BPMChange bpmChange, double time, int subDivision = 1)
    {
        double step = beatLength(bpmChange) / subDivision;
        double position = (time - bpmChange.StartTime) / step;

        return (float)(position - Math.Floor(position));
    }

    /// <summary>
    /// The time of the sub-beat of the section nearest to the given time, with each beat cut into
    /// subDivision equal parts.
    /// </summary>
    public static double FindNearestSubBeat(this BPMChange bpmChange, double time, int subDivision)
    {
        double step = beatLength(bpmChange) / subDivision;

        return bpmChange.StartTime + Math.Round((time - bpmChange.StartTime) / step) * step;
    }

    /// <summary>
    /// Length of one beat in milliseconds; a BPM of 0 counts as 60.
    /// </summary>
    private static double beatLength(BPMChange bpmChange) => 60000d / (bpmChange.BPM != 0 ? bpmChange.BPM : 60);
}
