/*
 * Draws a break overlay for gameplay: a grid of interlocking triangles tinted from the primary to
 * the tertiary colour, a seconds countdown above a separator bar, and the current rank and
 * accuracy. Load builds the grid, separator and countdown once, all transparent. Show stores the
 * break's start and end audio times, fades the triangles in after random delays, and fills a
 * centred data panel. While IsShown is set, Update shrinks the separator and refreshes the
 * countdown from audio time, and Hide fades everything out again. ShowDiscrete instead puts a
 * smaller rank and accuracy panel in the bottom-right corner without touching the grid or the
 * countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.UI.Elements.Ranking;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;
using Strings = NorlaRix.Game.Localisation.Strings;

namespace NorlaRix.Game.UI.Elements.Player;

public partial class BreakAnimation : Container
{
    /// <summary>
    /// The ruleset supplies the score, accuracy and estimated score that are read whenever a rank
    /// panel is built.
    /// </summary>
    public BreakAnimation(IRuleset ruleset) => this.Ruleset = ruleset;

    /// <summary>
    /// The outer list is indexed by column and the inner list by row. It is filled once in Load and
    /// read as Quads[i][j] by Show and Hide.
    /// </summary>
    public List<List<QuadrilaterSprite>> Quads { get; private set; } = new List<List<QuadrilaterSprite>>();

    public IRuleset Ruleset { get; }


    /// <summary>
    /// This is the edge length of each triangle. Columns are spaced half of it apart (Step) so that
    /// neighbouring triangles overlap, while rows are a full length apart.
    /// </summary>
    private float VectorSize => 216f;

    private int? _quadCountX;

    public int QuadCountX
    {
        get
        {
            if (_quadCountX != null) return _quadCountX.Value;
            // Because columns sit at half spacing, the count is twice the whole quads across plus
            // three spare columns. For example, a width of 1920 gives (int)(1920/216) = 8, so
            // 8*2+3 = 19 columns. The value is computed once and kept.
            _quadCountX = (int)(GameBase.ScaledWidth / VectorSize) * 2 + 3;
            return _quadCountX.Value;
        }
    }

    private int? _quadCountY;

    public int QuadCountY
    {
        get
        {
            if (_quadCountY != null) return _quadCountY.Value;
            // For example, a height of 1080 gives (int)(1080/216) = 5, plus one, so 6 rows.
            _quadCountY = (int)(GameBase.ScaledHeight / VectorSize) + 1;
            return _quadCountY.Value;
        }
    }


    public float Step => VectorSize / 2f;

    public double FromTime { get; private set; }

    public double ToTime { get; private set; }

    public bool IsShown { get; private set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    public Container DataContainer { get; private set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        RelativeSizeAxes = Axes.Both;
        // row flips after every cell and is reset to column, which flips once per column. This
        // gives a checkerboard of 0° and 180° rotations.
        var column = false;
        var row = false;
        Colour = Colour4.White;

        for (var i = 0; i < QuadCountX; i++)
        {
            Quads.Add(new List<QuadrilaterSprite>());

            for (var j = 0; j < QuadCountY; j++)
            {
                // The last two corners coincide, so each sprite is a triangle pointing down. The
                // 180° rotation of alternate cells turns it upward so that neighbours interlock.
                var vertex = new Quad(new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 1f),
                    new Vector2(0.5f, 1f));

                var center = new Vector2(GameBase.ScaledWidth / 2, GameBase.ScaledHeight / 2);
                var px = new Vector2(i * Step, j * VectorSize);

                // d is the cell's distance from the screen centre, measured in screen heights,
                // minus 0.6 and clamped to [0,1]. For example, 864 px from centre at a height of
                // 1080 gives 0.8 − 0.6 = 0.2, so the size is 216 − 0.8*40 = 184. Cells near the
                // centre get d = 0 and a size of 176.
                var d = Vector2.Distance(center, px) / GameBase.ScaledHeight;
                d = Math.Clamp(d - 0.6f, 0, 1);

                // The centre is subtracted from Position because anchor and origin are centred, so
                // grid cell (0,0) lands at the screen's top-left. Colour blends across columns by
                // i/QuadCountX.
                var quad = new QuadrilaterSprite(vertex)
                {
                    Size = new Vector2(VectorSize - (1 - d) * 40),
                    Position = -center + new Vector2(i * Step, j * VectorSize),
                    Origin = Anchor.Centre,
                    Anchor = Anchor.Centre,
                    Rotation = row ? 180 : 0,
                    Colour = MathUtils.Lerp(GameColors.Primary, GameColors.Tertiary, ((float)i) / QuadCountX),
                    Alpha = 0,
                    Depth = 0.5f
                };
                Quads[i].Add(quad);
                AddInternal(Quads[i][j]);
                row = !row;
            }

            column = !column;
            row = column;
        }

        // The quads use Depth 0.5, so the separator and countdown, at the default depth of 0, draw
        // in front of them.
        Separator = new BlockingBox()
        {
            Masking = true,
            Height = 10,
            Width = 10,
            CornerRadius = 5,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Alpha = 0
        };


        // The bottom-centre origin and Y of -5 keep the countdown just above the centre line,
        // leaving room for the data panel below it.
        AddInternal(TimeRemaning = new SpriteText()
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre,
            Font = new FontUsage("TimeBurner", 100f),
            Y = -5,
            Alpha = 0,
            Shadow = true,
            ShadowOffset = new Vector2(0, 0.01f)
        });

        AddInternal(Separator);
    }

    public SpriteText TimeRemaning { get; set; }

    /// <summary>
    /// Each call adds a new DataContainer and overwrites the reference, so Hide only fades out the
    /// container added most recently. FromTime, ToTime and IsShown are left unchanged.
    /// </summary>
    public void ShowDiscrete()
    {
        AddInternal(DataContainer = new Container
        {
            AutoSizeAxes = Axes.Both,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            Y = -5,
            X = -5,
            Alpha = 0
        });

        DataContainer.FadeIn(800);

        var letter = GetRankLetter();
        letter.Anchor = Anchor.TopRight;
        letter.Origin = Anchor.TopRight;

        // The "Rank" label is shifted left by the letter's width, which is only reliable once the
        // letter has loaded, so the label is added in the load callback.
        letter.OnLoadComplete += _ =>
        {
            DataContainer.Add(new SpriteText
            {
                Text = LocalisableString.Interpolate($"{Strings.System.GlobalStrings.Rank} : "),
                Colour = GameColors.Secondary,
                Font = new FontUsage("Varela", 40, "Bold"),
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                X = -letter.Width
            });
        };

        DataContainer.Add(letter);

        var flow = new TextFlowContainer
        {
            AutoSizeAxes = Axes.Both,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Y = 45
        };

        flow.AddText(new SpriteText
        {
            Text = LocalisableString.Interpolate($"{Strings.System.GlobalStrings.Accuracy} : "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 40, "Bold")
        });

        flow.AddText(new SpriteText
        {
            Text = $"{Ruleset.Score.Accuracy:0.00}%",
            Font = new FontUsage("Varela", 40)
        });

        DataContainer.Add(flow);
    }

    private RankLetter GetRankLetter()
    {
        // Bounds are strict, so exactly 875000 maps to A rather than S, and 900000 maps to S. Only
        // exactly 1000000 gives X.
        var rank = Ruleset.GetEstimatedScore() switch
        {
            1000000 => ScoreRankLetter.X,
            > 950000 => ScoreRankLetter.SS,
            > 875000 => ScoreRankLetter.S,
            > 750000 => ScoreRankLetter.A,
            > 675000 => ScoreRankLetter.B,
            > 500000 => ScoreRankLetter.C,
            > 375000 => ScoreRankLetter.D,
            _ => ScoreRankLetter.E
        };
        return new RankLetter(new ScoreRank(rank, Ruleset.Score.FullCombo), 40f);
    }

    /// <summary>
    /// Times are in the units of AudioManager.AudioTime, and Update divides the remaining time by
    /// 1000 to show seconds.
    /// </summary>
    public void Show(double currentAudioTime, double endTime)
    {
        FromTime = currentAudioTime;
        ToTime = endTime;
        IsShown = true;

        AddInternal(DataContainer = new Container
        {
            AutoSizeAxes = Axes.Both,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Y = 15,
            Alpha = 0
        });

        // Update leaves the width alone while this transform is running, so the grow-in is not
        // overwritten.
        Separator.ResizeWidthTo(1000, 800, Easing.Out).Then();
        Separator.FadeIn(800);
        TimeRemaning.FadeIn(800);
        DataContainer.FadeIn(800);

        for (var i = 0; i < QuadCountX; i++)
        {
            for (var j = 0; j < QuadCountY; j++)
            {
                var center = new Vector2(GameBase.ScaledWidth / 2, GameBase.ScaledHeight / 2);
                var px = new Vector2(i * Step, j * VectorSize);

                // The target opacity is distance*0.5, so triangles near the centre stay invisible
                // and the farthest reach 0.5.
                var distance = Vector2.Distance(center, px) / GameBase.ScaledHeight;
                distance = Math.Clamp(distance - 0.6f, 0, 1);
                // The loop variables are copied because a for-loop variable is shared across
                // iterations and would be captured at its final value.
                var i1 = i;
                var j1 = j;
                Scheduler.AddDelayed(() => { Quads[i1][j1].FadeTo(distance * 0.5f, GameBase.RNG.Next(200, 500)); },
                    (GameBase.RNG.Next(0, 500)));
            }
        }

        // Labels use a TopRight origin on a TopCentre anchor, while values start at the centre,
        // which forms two columns around the midline. The accuracy row sits 45 lower.
        DataContainer.Add(new SpriteText()
        {
            Text = LocalisableString.Interpolate($"{Strings.System.GlobalStrings.Rank} : "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 40, "Bold"),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight
        });

        var rankLetter = GetRankLetter();
        rankLetter.Anchor = Anchor.TopCentre;
        DataContainer.Add(rankLetter);
        DataContainer.Add(new SpriteText()
        {
            Text = LocalisableString.Interpolate($"{Strings.System.GlobalStrings.Accuracy} : "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 40, "Bold"),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Y = 45
        });

        DataContainer.Add(new SpriteText
        {
            Text = $"{Ruleset.Score.Accuracy:0.00}%",
            Font = new FontUsage("Varela", 40),
            Anchor = Anchor.TopCentre,
            Y = 45
        });
    }

    protected override void Update()
    {
        base.Update();
        if (!IsShown)
            return;
        // This is the fraction of the break elapsed after its first 1000 units. For example, with
        // From 0, To 11000 and audio at 6000, (6000−1000)/10000 = 0.5, so the width is 500.
        var time = (float)((AudioManager.AudioTime - FromTime - 1000) / (ToTime - FromTime - 1000));

        if (Separator != null && !Separator.Transforms.Any()) Separator.Width = 1000 * (1 - time);
        // The remaining time is rounded up to whole seconds, so 4200 remaining shows 5.
        TimeRemaning.Text = $"{Math.Ceiling((ToTime - AudioManager.AudioTime) / 1000)}";
    }

    public override void Hide()
    {
        TimeRemaning.Text = "0";
        Separator.FadeOut(500);
        TimeRemaning.FadeOut(500);
        // DataContainer is null if no panel was ever shown. Expire removes it once the fade ends.
        DataContainer?.FadeOut(500).Expire();
        IsShown = false;

        for (var i = 0; i < QuadCountX; i++)
        {
            for (var j = 0; j < QuadCountY; j++)
            {
                var i1 = i;
                var j1 = j;
                // This mirrors Show, fading each triangle to zero after its own random delay.
                Scheduler.AddDelayed(() => { Quads[i1][j1].FadeTo(0, GameBase.RNG.Next(200, 500)); },
                    (GameBase.RNG.Next(0, 500)));
            }
        }
    }

    public BlockingBox Separator { get; set; }
}
