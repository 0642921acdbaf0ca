/*
 * Draws a row of beat cells over the visible part of a timeline, one per beat of each BPM section,
 * each placed at its time as a fraction of the track length. On each update Reload works out which
 * times are on screen, creates any cell not yet in Cells and adds it as a child. Expired cells
 * remove their own key. InvalidateTiming drops every cell and key, so the next update rebuilds
 * them from the current timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Elements.Shared;

public partial class BeatSnapIndicator : Container
{
    public CommonBeatmap WorkingBeatmap { get; }

    public float BarWidth { get; set; } = 4f;

    public BindableInt BeatSnap { get; }
    public BindableDouble AudioTime { get; }

    /// <summary>
    /// Keyed by BPM section and beat index, so a beat that is already drawn is not created again.
    /// </summary>
    public Dictionary<(BPMChange bpm, int i), BeatSnapCell> Cells { get; } = new();

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    public BeatSnapIndicator(CommonBeatmap workingBeatmap, BindableInt beatSnap, BindableDouble audioTime)
    {
        WorkingBeatmap = workingBeatmap;
        BeatSnap = beatSnap;
        AudioTime = audioTime;

        OnUpdate += _ => Reload();
    }

    public void InvalidateTiming()
    {
        Clear();
        Cells.Clear();
    }

    private void Reload()
    {
        List<BPMChange> bpmChanges = WorkingBeatmap.GetBPMChanges().ToList();

        if (bpmChanges.Count == 0)
            return;

        BPMChange lastBPM = bpmChanges.Last();

        // Maps the left and right edges of the game's width to track time; for example, a local X
        // of a quarter of DrawWidth on a 200000 ms track gives 50000.
        float startPosition = (ToLocalSpace(Vector2.Zero).X / DrawWidth) * (float)AudioTime.MaxValue;
        float endPosition = (ToLocalSpace(new Vector2(GameBase.DrawWidth, 0)).X / DrawWidth) * (float)AudioTime.MaxValue;

        float startBPMtime = MathF.Max(startPosition, bpmChanges.First().StartTime);
        float endBPMtime = endPosition;

        foreach (BPMChange bpm in bpmChanges)
        {
            // Time to next BPM or end. Then divided by the beat length
            int end = bpm != lastBPM ? bpmChanges[bpmChanges.IndexOf(bpm) + 1].StartTime : (int)AudioTime.MaxValue;
            // Beat length in ms: a BPM of 120 gives 500. A BPM of 0 uses 60 instead, which avoids
            // dividing by zero.
            double bpmLength = 60000 / ((bpm.BPM != 0 ? bpm.BPM : 60));

            // Beats in this section, rounded: a 10000 ms section at 500 ms per beat gives 20.
            int clipEnd = (int)Math.Round((end - bpm.StartTime) / bpmLength);

            // Starts at the beat at or just before the left edge, and never below index 0.
            for (int i = Math.Max(0, (int)Math.Floor((startBPMtime - bpm.StartTime) / bpmLength)); i < clipEnd; i++)
            {
                float time = bpm.StartTime + (float)(bpmLength * i);

                // The first beat past the right edge ends the whole reload, not just this section.
                if (time > endBPMtime)
                    return;

                if (!Cells.TryGetValue((bpm, i), out _))
                {
                    float cellX = time / (float)AudioTime.MaxValue;
                    BeatSnapCell cell = new BeatSnapCell(bpm, BarWidth, i, BeatSnap)
                    {
                        X = cellX,
                        RelativeSizeAxes = Axes.Both,
                        RelativePositionAxes = Axes.X,
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                        Width = (float)(bpmLength / AudioTime.MaxValue)
                    };

                    Cells[(bpm, i)] = cell;
                    // The copy keeps this cell's index for the Expired handler, because the loop
                    // variable keeps changing after the handler is attached.
                    int i1 = i;
                    cell.Expired += () => { Cells.Remove((bpm, i1)); };

                    AddInternal(cell);
                }
            }
        }
    }

    protected override void AddInternal(Drawable drawable)
    {
        // Skips a drawable whose X, colour and width all match an existing child.
        if (Children.Any(s => s.X == drawable.X && s.Colour.Equals(drawable.Colour) && s.Width == drawable.Width))
            return;

        base.AddInternal(drawable);
    }
}
