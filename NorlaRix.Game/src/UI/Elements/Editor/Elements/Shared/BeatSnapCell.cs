/*
 * Draws the tick marks for one beat of the editor timeline: a main beat line plus coloured
 * subdivision lines chosen by the current beat snap. It also removes itself once it scrolls fully
 * off screen. The cell is built from a BPMChange, a bar width, a beat index and a beat snap
 * bindable, and Reload clears and rebuilds the ticks at load and whenever the snap value changes.
 * Reload passes each counter from 1 to the snap value to one of three generators, and each
 * generator draws only for certain counter values, so larger snaps stack finer layers on top of
 * coarser ones. Update checks the cell's screen bounds every frame and raises Expired before
 * expiring.
 */
using System.Diagnostics.CodeAnalysis;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;

namespace NorlaRix.Game.UI.Elements.Editor.Elements.Shared;

using Editor = NorlaRix.Game.UI.Screens.Editor;

public partial class BeatSnapCell : Container
{
    /// <summary>
    /// Timing section the ticks belong to; Reload reads its BeatDivisor to decide which beat lines
    /// mark a bar start, and may write to it.
    /// </summary>
    public BPMChange BPM { get; }
    /// <summary>
    /// Absolute width of each tick line, since only the Y axis is relatively sized; bar-start lines
    /// use twice this.
    /// </summary>
    public float BarWidth { get; }
    /// <summary>
    /// Index of this beat within the timing section; a negative value leaves the cell empty.
    /// </summary>
    public int BeatIndex { get; }
    public BindableInt BeatSnap { get; }

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    public BeatSnapCell(BPMChange bpm, float barWidth, int beatIndex, BindableInt beatSnap)
    {
        BPM = bpm;
        BarWidth = barWidth;
        BeatIndex = beatIndex;
        // Reload is wired to this local copy, so every value change that reaches it redraws the
        // cell.
        BeatSnap = beatSnap.CreateLooseBound();

        BeatSnap.ValueChanged += _ => Reload();
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // ValueChanged only fires on later changes, so the first set of ticks is drawn here.
        Reload();
    }

    /// <summary>
    /// Raised from Update once the cell lies entirely outside the screen's horizontal span.
    /// </summary>
    public event Action? Expired;

    protected override void Update()
    {
        base.Update();

        // Screen-space test: the cell's right edge is left of x 0, or its left edge is past
        // GameBase's draw width. A cell that only partly overlaps the screen is kept.
        if (
            ScreenSpaceDrawQuad.TopRight.X < 0
            || ScreenSpaceDrawQuad.TopLeft.X > GameBase.DrawWidth
        )
        {
            // Listeners run before Expire() marks the cell for removal.
            Expired?.Invoke();
            Expire();
        }
    }

    public void Reload()
    {
        // Drops the ticks from the previous snap so repeated reloads don't stack lines.
        Clear();

        if (BeatIndex < 0)
            return;

        // Counter i runs from 1 to the snap and is passed as the generator's beatSnap argument,
        // while the branch is picked by the total snap. Example: snap 8 feeds i = 1..8 into
        // GenerateQuarterBased, which draws only at i = 1, 2, 4 and 8, giving the beat line, the
        // half, the quarters and the eighths. A snap of 0 or less runs no iterations and leaves
        // the cell empty.
        for (var i = 1; i <= BeatSnap.Value; i++)
        {
            // Falls back to 4 when the divisor is 0, so the bar-start modulus never divides by
            // zero; this writes to the BPMChange object itself.
            BPM.BeatDivisor = BPM.BeatDivisor == 0 ? 4 : BPM.BeatDivisor;

            switch (BeatSnap.Value)
            {
                // Snap 10 is drawn as sixteenths, not tenths, by GenerateQuarterBased's case 10.
                case 1 or 2 or 4 or 8 or 10:
                    GenerateQuarterBased(i, BeatIndex, BPM);
                    break;
                // Snap 9 is the only value whose counter reaches 7, so it is drawn as twelfths.
                case 3 or 6 or 9:
                    GenerateThirdBased(i, BeatIndex, BPM);
                    break;
                // Receives 5, 7 and every value not listed above, such as 11 or 12.
                default:
                    GenerateOtherBased(i, BeatIndex, BPM);
                    break;
            }
        }
    }

    /// <summary>
    /// Draws the beat line at counter 1, and fifths or sevenths at i / snap. Each subdivision block
    /// runs only when the snap is no larger than its divisor. For snap 7 the counter passes 5, but
    /// the fifths block is skipped. Snaps above 7 that land here get only the beat line.
    /// </summary>
    private void GenerateOtherBased(int beatSnap, int beatIndex, BPMChange bpm)
    {
        switch (beatSnap)
        {
            case 1:
                // Anchor Centre with Origin CentreLeft and relative X puts each line's left edge X
                // cell-widths to the right of the cell's centre, vertically centred. Relative Y
                // sizing makes Height a fraction of the cell height. The beat line sits at X 0 at
                // full height. Its width doubles when beatIndex is a multiple of the divisor: with
                // divisor 4, beats 0, 4 and 8 get double width and beat 5 gets single width.
                AddInternal(
                    new CircularContainer
                    {
                        Masking = true,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.CentreLeft,

                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Y,

                        Width = beatIndex % bpm.BeatDivisor == 0 ? BarWidth * 2 : BarWidth,
                        Child = new Box { RelativeSizeAxes = Axes.Both },
                        Depth = 0f,
                    }
                );
                break;
            case 5:
            {
                if (BeatSnap.Value <= 5)
                {
                    // For snap 5, i = 1..4 gives X = 0.2, 0.4, 0.6 and 0.8; the loop stops before
                    // 5/5.
                    for (var i = 1; i < 5; i++)
                    {
                        AddInternal(
                            new CircularContainer
                            {
                                Masking = true,
                                Anchor = Anchor.Centre,
                                Origin = Anchor.CentreLeft,
                                RelativePositionAxes = Axes.X,
                                RelativeSizeAxes = Axes.Y,
                                Width = BarWidth,
                                X = (float)i / BeatSnap.Value,
                                Child = new Box { RelativeSizeAxes = Axes.Both },
                                Height = 0.6f,
                                Colour = Colour4.MediumPurple,
                                Depth = 0f,
                            }
                        );
                    }
                }

                break;
            }
            case 7:
            {
                if (BeatSnap.Value <= 7)
                {
                    // For snap 7 this gives six lines at 1/7 through 6/7, at half the cell height.
                    for (var i = 1; i < 7; i++)
                    {
                        AddInternal(
                            new CircularContainer
                            {
                                Masking = true,
                                Anchor = Anchor.Centre,
                                Origin = Anchor.CentreLeft,
                                RelativePositionAxes = Axes.X,
                                RelativeSizeAxes = Axes.Y,
                                Width = BarWidth,
                                X = (float)i / BeatSnap.Value,
                                Child = new Box { RelativeSizeAxes = Axes.Both },
                                Height = 0.5f,
                                Colour = Colour4.IndianRed,
                                Depth = 0f,
                            }
                        );
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Draws the beat line at counter 1, thirds at 3, sixths at 6 and twelfths at 7. Snap 3 reaches
    /// counters 1 and 3. Snap 6 adds the sixths. Snap 9 also reaches 7 and so shows twelfths rather
    /// than ninths.
    /// </summary>
    private void GenerateThirdBased(int beatSnap, int beatIndex, BPMChange bpm)
    {
        switch (beatSnap)
        {
            case 1:
                Add(
                    new CircularContainer
                    {
                        Masking = true,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.CentreLeft,

                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Y,

                        Width = beatIndex % bpm.BeatDivisor == 0 ? BarWidth * 2 : BarWidth,
                        Child = new Box { RelativeSizeAxes = Axes.Both },
                        Depth = 0f,
                    }
                );
                break;
            case 3:
            {
                // Lines at 1/3 and 2/3, at half the cell height.
                for (var i = 1; i < 3; i++)
                {
                    Add(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .5f,

                            X = (float)i / 3,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.ThirdColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
            case 6:
            {
                // Odd numerators only (1/6, 3/6, 5/6), because 2/6 and 4/6 coincide with the
                // thirds already drawn.
                for (var i = 1; i < 6; i += 2)
                {
                    Add(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .25f,

                            X = (float)i / 6,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.SixthBeatColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
            case 7:
            {
                // Odd twelfths from 1/12 to 11/12; each even twelfth coincides with a sixth or
                // third line that is already drawn.
                for (var i = 1; i < 12; i += 2)
                {
                    Add(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .125f,

                            X = (float)i / 12,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.TwelveColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
        }
    }

    /// <summary>
    /// Draws the beat line at counter 1, the half at 2, quarters at 4, eighths at 8 and sixteenths
    /// at 10. Heights shrink at each level (0.75, 0.5, 0.25, 0.125), so finer lines are shorter
    /// than coarser ones.
    /// </summary>
    private void GenerateQuarterBased(int beatSnap, int beatIndex, BPMChange bpm)
    {
        switch (beatSnap)
        {
            case 1:
                Add(
                    new CircularContainer
                    {
                        Masking = true,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.CentreLeft,

                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Y,

                        Width = beatIndex % bpm.BeatDivisor == 0 ? BarWidth * 2 : BarWidth,
                        Child = new Box { RelativeSizeAxes = Axes.Both },
                        Depth = 0f,
                    }
                );
                break;
            case 2:
                // A single half-beat line at X 0.5, at three quarters of the cell height.
                Add(
                    new CircularContainer
                    {
                        Masking = true,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.CentreLeft,
                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Y,

                        Width = BarWidth,
                        Height = .75f,

                        X = .5f,
                        Child = new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            Colour = Editor.HalfBeatColour,
                        },
                        Depth = 0f,
                    }
                );
                break;
            case 4:
            {
                // Odd quarters only (1/4 and 3/4); 2/4 is already the half line from counter 2.
                for (var i = 1; i < 4; i += 2)
                {
                    Add(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .5f,

                            X = (float)i / 4,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.QuarterBeatColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
            case 8:
            {
                // Odd eighths from 1/8 to 7/8; the even eighths are already covered by the half
                // and quarter layers.
                for (var i = 1; i < 8; i += 2)
                {
                    Add(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .25f,

                            X = (float)i / 8,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.EighthBeatColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
            case 10:
            {
                // Draws eight lines at the odd sixteenths from 1/16 to 15/16, so snap 10 shows a
                // sixteenth grid over the coarser layers.
                for (var i = 1; i < 16; i += 2)
                {
                    AddInternal(
                        new CircularContainer
                        {
                            Masking = true,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.CentreLeft,
                            RelativePositionAxes = Axes.X,
                            RelativeSizeAxes = Axes.Y,

                            Width = BarWidth,
                            Height = .125f,

                            X = (float)i / 16,
                            Child = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Editor.SixteenBeatColour,
                            },
                            Depth = 0f,
                        }
                    );
                }

                break;
            }
        }
    }
}
