/*
 * Shows the results of one play: the map's title and artist, the score, rank letter, mods,
 * accuracy and combo, with Back, Replay and Retry buttons along the bottom. Load finds the beatmap
 * by the score's MD5 and builds the layout from the public properties and ScoreAttach, so these
 * are set before the screen loads. It then calls AdvancedLoading, which adds a counts graph and,
 * when the score has a hit map, a hit grid and a drawer that slides up with detailed graphs. On
 * entering, the screen records the previous screen for Restart and runs ComputeScore, which saves
 * the player's own non-Auto score and may submit it.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Models;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Ranking;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osuTK;
using osuTK.Input;
using Container = osu.Framework.Graphics.Containers.Container;

namespace NorlaRix.Game.UI.Screens;

public partial class Ranking : Screen
{
    /// <summary>
    /// Shown rounded to two decimals with a percent sign; 98.456 is shown as "98.46%".
    /// </summary>
    public float Accuracy { get; set; }

    /// <summary>
    /// Shown with an "x" suffix; 312 becomes "312x".
    /// </summary>
    public int MaxCombo { get; set; }

    public int Score { get; set; }

    /// <summary>
    /// When set, the combo value is drawn in the secondary colour instead of white.
    /// </summary>
    public bool FC { get; set; }

    public HitMap HitMap { get; set; }

    /// <summary>
    /// Adds the Retry button and is one of the conditions ComputeScore checks before it saves or
    /// submits.
    /// </summary>
    public bool Self { get; set; }

    /// <summary>
    /// Passed to the detailed hit map and hit graph in the advanced drawer.
    /// </summary>
    public IRuleset Ruleset { get; set; }

    public string UserID { get; set; }

    /// <summary>
    /// Shown at the end of the drawer's text line, after "played by".
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Adds the Replay button to the lower bar.
    /// </summary>
    public bool CanReplay { get; set; }

    public DateTime PlayTime { get; set; }

    /// <summary>
    /// Set from the transition in OnEntering; Restart only works when it is a Player.
    /// </summary>
    public IScreen LastScreen { get; set; }

    /// <summary>
    /// The source for the map lookup, rank letter, mods, graphs, replay, saving and submission.
    /// </summary>
    public Score ScoreAttach { get; set; }

    /// <summary>
    /// Gates submission in ComputeScore, both for maps already up to date and for maps verified on
    /// the spot.
    /// </summary>
    public bool CanSubmit { get; set; }

    public Container LowerBar { get; private set; }

    public Box RightBox { get; private set; }

    internal BasicScoreHitMap BasicScoreHitmap { get; private set; }

    public ScoreCountsGraph ScoreCountGraph { get; private set; }

    public SpriteText ScoreText { get; private set; }

    public SpriteText ScoreLabel { get; private set; }
    /// <summary>
    /// Typed as Drawable, but Load fills it with a RankLetter.
    /// </summary>
    public Drawable RankLetter { get; private set; }

    public SmoothPath LeftLine { get; private set; }

    public SmoothPath RightLine { get; private set; }

    public Box LeftBox { get; private set; }

    public ModsDisplay ModsDisplay { get; private set; }

    public SpriteText AccuracyLabel { get; private set; }

    public SpriteText ComboLabel { get; private set; }

    public SpriteText AccuracySprite { get; private set; }

    public SpriteText ComboSprite { get; private set; }

    public SpriteText ArtistSprite { get; private set; }

    public SpriteText TitleSprite { get; private set; }

    /// <summary>
    /// The beatmap found by the score's MD5; its title, artist and creator fill the header and the
    /// drawer text.
    /// </summary>
    private Beatmap _level;

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private ScoreManager ScoreManager { get; set; }

    [Resolved]
    private OnlineClient OnlineClient { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    [Resolved]
    private BackgroundManager Background { get; set; }

    [Resolved]
    private ModulesOverlay Modules { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    /// <summary>
    /// Builds the layout in fixed pixel offsets, then adds the advanced parts last because they
    /// read _level.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        // The score carries the map it was played on; a score shown from a file or a download may
        // belong to another map than the one currently selected.
        _level = MapManager.GetBeatmapByMD5(ScoreAttach.Beatmap.BeatmapMD5);

        AddInternal(TitleSprite = new SpriteText
        {
            Text = _level.Title,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Font = new FontUsage("TimeBurner", 100),
            Y = 40
        });
        AddInternal(ArtistSprite = new SpriteText
        {
            Text = _level.Artist,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Font = new FontUsage("Varela", 50),
            Colour = GameColors.PrimarySubtle,
            Y = 150
        });

        // The score sits on a panel along the left edge, the accuracy and the combo on one along
        // the right edge, each topped by a line; the rank letter stands between them.
        AddInternal(LeftBox = new Box
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(650, 220),
            Y = -50,
            Colour = GameColors.Background,
            Alpha = 0.7f
        });
        AddInternal(LeftLine = new SmoothPath
        {
            PathRadius = 5,
            Vertices = [Vector2.Zero, new Vector2(650, 0)],
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Y = -160,
            Colour = GameColors.Primary
        });
        AddInternal(RightBox = new Box
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Size = new Vector2(650, 220),
            Y = -50,
            Colour = GameColors.Background,
            Alpha = 0.7f
        });
        AddInternal(RightLine = new SmoothPath
        {
            PathRadius = 5,
            Vertices = [Vector2.Zero, new Vector2(650, 0)],
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Y = -160,
            Colour = GameColors.Primary
        });

        // The label's bottom edge and the value's top edge both sit at Y -60, so the label rests
        // directly above the number.
        AddInternal(ScoreLabel = new SpriteText
        {
            Text = GlobalStrings.Score,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.BottomLeft,
            Font = new FontUsage("Varela", 40),
            Colour = GameColors.Secondary,
            X = 80,
            Y = -60
        });
        // Grouped by thousands with spaces, as the song selection lists scores: 1234567 becomes
        // "1 234 567".
        AddInternal(ScoreText = new SpriteText
        {
            Text = Score.ToString("N0", CultureInfo.InvariantCulture).Replace(",", " "),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.TopLeft,
            Font = new FontUsage("TimeBurner", 90),
            X = 80,
            Y = -60
        });

        // The rank letter is drawn at size 250 in the centre, level with both panels.
        AddInternal(RankLetter = new RankLetter(ScoreAttach.Rank, 250)
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Y = -60
        });
        // Its top edge sits 100 below the centre, under the rank letter.
        AddInternal(ModsDisplay = new ModsDisplay(ScoreAttach.Mods)
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Height = 50,
            Y = 100
        });

        // Label and value pairs stack from the right edge at Y -150, -115, -50 and -15, each label
        // 35 above its value.
        AddInternal(AccuracyLabel = new SpriteText
        {
            Text = GlobalStrings.Accuracy,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.TopRight,
            Font = new FontUsage("Varela", 35),
            Colour = GameColors.Secondary,
            X = -80,
            Y = -150
        });
        AddInternal(AccuracySprite = new SpriteText
        {
            Text = $"{Math.Round(Accuracy, 2)}%",
            Anchor = Anchor.CentreRight,
            Origin = Anchor.TopRight,
            Font = new FontUsage("Varela", 55),
            X = -80,
            Y = -115
        });
        AddInternal(ComboLabel = new SpriteText
        {
            Text = GlobalStrings.MaxCombo,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.TopRight,
            Font = new FontUsage("Varela", 35),
            Colour = GameColors.Secondary,
            X = -80,
            Y = -50
        });
        AddInternal(ComboSprite = new SpriteText
        {
            Text = $"{MaxCombo}x",
            Anchor = Anchor.CentreRight,
            Origin = Anchor.TopRight,
            Font = new FontUsage("Varela", 55),
            Colour = FC ? GameColors.Secondary : Colour4.White,
            X = -80,
            Y = -15
        });

        // Depth -1 keeps the bar in front of the advanced panel, whose top rests along the bar's
        // upper edge.
        AddInternal(LowerBar = new Container
        {
            RelativeSizeAxes = Axes.X,
            Height = 100,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Depth = -1,
            Children = new Drawable[]
            {
                new Box
                {
                    // Depth 1 keeps the background behind the Back button inside the bar.
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                    Depth = 1
                },
                new MenuButton(GlobalStrings.Back, new Vector2(50, 100), new Vector2(300, 100), GameColors.Primary, () => this.Exit(), Anchor.BottomLeft, Anchor.BottomLeft)
            }
        });

        // Replay and Retry both anchor bottom-right at offsets 200 and 500, which are 300 apart,
        // the width of one button, so they sit side by side.
        if (CanReplay)
            LowerBar.Add(new MenuButton(GlobalStrings.Replay, new Vector2(200, 100), new Vector2(300, 100), GameColors.Tertiary, ReplayScore, Anchor.BottomRight, Anchor.BottomRight));

        // Only the player's own play came from a Player that can start the map again.
        if (Self)
            LowerBar.Add(new MenuButton(GlobalStrings.Retry, new Vector2(500, 100), new Vector2(300, 100), GameColors.Secondary, Restart, Anchor.BottomRight, Anchor.BottomRight));

        // Runs after _level is set, because the drawer text reads the title, artist and creator.
        AdvancedLoading();
    }

    /// <summary>
    /// Builds a rounded panel with the judgement label in its colour and, except for a miss, the
    /// perfect, good and meh counts of the sub-judgement.
    /// </summary>
    private Container GetTooltip(Judgement judgment, SubJudgement subJudgements)
    {
        var cont = new Container
        {
            AutoSizeAxes = Axes.Both,
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                    Depth = 1
                },
                new SpriteText
                {
                    Text = judgment.GetLabel(),
                    Colour = judgment.GetAssociatedColour(),
                    Y = 5,
                    X = 5,
                    Font = new FontUsage("Varela", 40, "Bold"),
                    Margin = new MarginPadding(5)
                }
            }
        };

        // A miss has no sub-judgement breakdown, so the tooltip shows only the judgement label.
        if (judgment == Judgement.Miss)
            return cont;

        // Y 50 places the breakdown below the 40-point label.
        TextFlowContainer subText = new TextFlowContainer
        {
            AutoSizeAxes = Axes.Both,
            Y = 50,
            X = 5,
            Margin = new MarginPadding(5)
        };

        // Each line is a bold "label: " in the secondary colour followed by the count, then
        // NewLine starts the next pair.
        subText.AddText(new SpriteText
        {
            Text = LocalisableString.Interpolate($"{RankingStrings.SubStatPerfect}: "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 30, "Bold")
        });

        subText.AddText(new SpriteText
        {
            Text = subJudgements.Perfect.ToString(),
            Font = new FontUsage("Varela", 30)
        });

        subText.NewLine();

        subText.AddText(new SpriteText
        {
            Text = LocalisableString.Interpolate($"{RankingStrings.SubStatGood}: "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 30, "Bold")
        });

        subText.AddText(new SpriteText
        {
            Text = subJudgements.Good.ToString(),
            Font = new FontUsage("Varela", 30)
        });
        subText.NewLine();

        subText.AddText(new SpriteText
        {
            Text = LocalisableString.Interpolate($"{RankingStrings.SubStatMeh}: "),
            Colour = GameColors.Secondary,
            Font = new FontUsage("Varela", 30, "Bold")
        });

        subText.AddText(new SpriteText
        {
            Text = subJudgements.Meh.ToString(),
            Font = new FontUsage("Varela", 30)
        });

        cont.Add(subText);

        return cont;
    }

    /// <summary>
    /// Adds the counts graph, and only when the score has a hit map does it go on to add the grid
    /// and the slide-up drawer.
    /// </summary>
    private void AdvancedLoading()
    {
        // Starts at Alpha 0 and fades in over 300 ms just below the mods display.
        AddInternal(ScoreCountGraph = new ScoreCountsGraph(ScoreAttach)
            {
                Y = 190,
                Anchor = Anchor.Centre,
                Origin = Anchor.TopCentre,
                Size = new Vector2(400, 50),
                Masking = true,
                CornerRadius = 25,
                Alpha = 0
            }
        );

        ScoreCountGraph.FadeIn(300);

        // Without a hit map there is nothing to draw in the grid or drawer, so only the counts
        // graph is shown.
        if (ScoreAttach.HitMap == null)
            return;

        // Sits 100 above the bottom, right on top of the lower bar.
        AddInternal(BasicScoreHitmap = new BasicScoreHitMap(ScoreAttach)
            {
                Name = "ScoreGrid",
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Y = -100,
                Height = 70,
                Width = 900
            }
        );

        BasicScoreHitmap.FadeInFromZero(300);

        // Anchored at the bottom with its top edge at Y -100, the 910-tall drawer starts almost
        // entirely below the screen, its first 100 pixels hidden by the lower bar.
        var advancedDrawer = new Container
        {
            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.TopCentre,
            Height = 910,
            Y = -100,
            Children = new Drawable[]
            {
                new BlockingBox
                {
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background
                }
            }
        };
        AddInternal(advancedDrawer);

        // Declared as null first so the open button's own click handler can refer to it to fade it
        // out.
        UIButton openButton = null;
        // Origin BottomRight on the drawer's top-right corner places this tab above the drawer's
        // top edge, so it stays visible while the drawer is closed.
        advancedDrawer.Add(openButton = new UIButton(RankingStrings.AdvancedTab, Vector2.Zero, new Vector2(300, 50), GameColors.Secondary, () =>
            {
                // Moving to Y -1010 lifts the top 1010 above the bottom, so the 910-tall drawer
                // ends at -100, just above the lower bar.
                advancedDrawer.MoveToY(-1010, 500, Easing.Out);
                openButton.FadeOut(500, Easing.Out);
            }, Anchor.TopRight, Anchor.BottomRight)
        );
        openButton.FadeInFromZero(300, Easing.Out);

        // Closing moves the drawer back to Y -100 and fades the tab back in.
        advancedDrawer.Add(new UIButton(GlobalStrings.Close, new Vector2(-20, 10), new Vector2(300, 50), GameColors.Secondary, () =>
        {
            advancedDrawer.MoveToY(-100, 500, Easing.Out);
            openButton.FadeIn(500, Easing.Out);
        }, Anchor.TopRight, Anchor.TopRight));
        advancedDrawer.Add(new AdvancedHitMap(Ruleset)
            {
                Width = 1000,
                Height = 400,
                Y = 70,
                X = 50
            }
        );
        // Rotated by -90 degrees, so its 400 width becomes its height on screen and its 500 height
        // its width; the top-right origin at X 1055 places it beside the hit map.
        advancedDrawer.Add(new AdvancedHitGraph(ScoreAttach, Ruleset)
            {
                Height = 500,
                Width = 400,
                Origin = Anchor.TopRight,
                X = 1055,
                Y = 70,
                Rotation = -90
            }
        );

        // Builds one line reading title, "by", artist with the creator in brackets, "played by"
        // and the username, with the two connecting words in the subtle colour.
        var levelText = new TextFlowContainer(s =>
            {
                s.Font = new FontUsage("Varela", 40);
            }
        )
        {
            AutoSizeAxes = Axes.X,
            Height = 70,
            X = 50,
            TextAnchor = Anchor.Centre
        };

        levelText.AddText(_level.Title);
        levelText.AddText(" ");
        levelText.AddText(new SpriteText
        {
            Text = GlobalStrings.By,
            Colour = GameColors.PrimarySubtle
        });
        levelText.AddText($" {_level.Artist} [{_level.Creator}] ");
        levelText.AddText(new SpriteText
        {
            Text = RankingStrings.PlayedBy,
            Colour = GameColors.PrimarySubtle
        });
        levelText.AddText(" ");
        levelText.AddText(Username);

        advancedDrawer.Add(levelText);
    }

    /// <summary>
    /// Throws when the previous screen is not a Player; otherwise it sets LevelRestarting on that
    /// Player's SongSelection and exits this screen.
    /// </summary>
    private void Restart()
    {
        SongSelection songSelection = LastScreen is Player p ? p.SongSelection : throw new Exception("Cannot Restart on this ScreenStack");
        songSelection.LevelRestarting = true;
        this.Exit();
    }

    /// <summary>
    /// Called when a screen pushed on top, such as a replay, returns here.
    /// </summary>
    public override void OnResuming(ScreenTransitionEvent e)
    {
        // Clears pending background transforms, so the scheduled fade and blur are not overridden
        // by ones still running.
        Background.ClearTransforms();

        Schedule(() => Background.FadeTo(0.7f, 300));

        // The blur is added only when the shaders setting is on.
        if (GameConfigManager.Get<bool>(MainSettings.Shaders))
            Schedule(() => Background.BlurTo(Vector2.One * 20, 500));
        base.OnResuming(e);
    }

    /// <summary>
    /// Sets the global mods to the score's mods before pushing the Player, so the replay runs with
    /// the same mods.
    /// </summary>
    private void ReplayScore()
    {
        GameBase.Mods = ScoreAttach.Mods;
        this.Push(new Player(ScoreAttach));
    }

    /// <summary>
    /// Saves and submits only scores without Auto, whose user ID matches the signed-in user
    /// ignoring case, and that come from the player's own play.
    /// </summary>
    private void ComputeScore()
    {
        // Skip if score is using Autopilot or does not belong to the signed-in user
        if ((ScoreAttach.Mods & Mods.Auto) > 0 ||
            !string.Equals(ScoreAttach.UserID, OnlineClient.Self?.ID, StringComparison.InvariantCultureIgnoreCase) || !Self)
            return;

        // The score is written to a file and stored in the database before any online step.
        ScoreManager.SaveScoreLocally(ScoreAttach, ScoreManager.ScorePath);
        ScoreManager.StoreInDb(ScoreAttach);

        // The filename check keeps the in-memory list from getting a second copy of a score
        // already listed.
        if (ScoreManager.Scores.All(s => s.Filename != ScoreAttach.Filename))
            ScoreManager.Scores.Add(ScoreAttach);

        // Any status other than ToCheck or UpToDate leaves the score saved locally but not
        // submitted.
        switch (MapManager.CurrentDiff.Status)
        {
            case MapStatus.ToCheck:
                // The set is verified first; the result is stored on the current difficulty and
                // submission follows only if it is UpToDate and CanSubmit is set.
                MapManager.VerifySetIntegrity(MapManager.CurrentSet).ContinueWith(status =>
                    {
                        MapManager.CurrentDiff.Status = status.Result;
                        if (status.Result == MapStatus.UpToDate && CanSubmit)
                            ScoreManager.Submit(ScoreAttach);
                    }
                );
                break;
            case MapStatus.UpToDate:
                if (CanSubmit)
                    ScoreManager.Submit(ScoreAttach);
                break;
        }
    }

    /// <summary>
    /// Always returns true, so key presses are not passed further; Escape leaves the screen.
    /// </summary>
    protected override bool OnKeyDown(KeyDownEvent e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape)
            this.Exit();
        return true;
    }

    /// <summary>
    /// Records the previous screen before ComputeScore and Restart need it, shows the modules
    /// overlay and clears the window title.
    /// </summary>
    public override void OnEntering(ScreenTransitionEvent last)
    {
        LastScreen = last.Last;
        Modules.Show();

        GameBase.Title = string.Empty;
        // Dims the background to half, while returning from a pushed screen fades it to 0.7.
        Background.FadeTo(0.5f, 300);
        ComputeScore();
        base.OnEntering(last);
    }

    /// <summary>
    /// Restores the background to full opacity for the screen shown next.
    /// </summary>
    public override bool OnExiting(ScreenExitEvent next)
    {
        Background.FadeIn(300);
        return base.OnExiting(next);
    }
}
