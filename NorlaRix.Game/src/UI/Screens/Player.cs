/*
 * Holds the state and on-screen feedback for one play session. The constructors set up one of
 * three kinds of session: a live play, an auto play whose score is also the backed score, or a
 * replay that scores afresh against a recorded score. The Combo, ScorePts and Passed setters keep
 * the Score object in sync and start the matching animations on the combo text, the score counter,
 * the life bar and the clear flash. Health gain and loss per hit come from a fixed pool divided by
 * the number of scoring opportunities. A keyframe table maps design transformation types to
 * changes on the upper and lower bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Online;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Gameplay;
using NorlaRix.Game.UI.Elements.Mobile;
using NorlaRix.Game.UI.Elements.Player;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Development;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.EnumExtensions;
using osu.Framework.Extensions.ObjectExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Screens;
using osu.Framework.Threading;
using osu.Framework.Timing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using osuTK;
using osuTK.Graphics;
using MathUtils = NorlaRix.Game.Utils.MathUtils;
using Rectangle = osu.Framework.Graphics.Shapes.Rectangle;

namespace NorlaRix.Game.UI.Screens;

public partial class Player : Screen
{
    /// <summary>
    /// A fixed pool that is split across the map's scoring opportunities to get the per-hit gain
    /// (HealthPop) and loss (HealthDrop).
    /// </summary>
    private const int HEALTH_POOL = 1000000;
    private const short HEALTH_VARIANT = 2;

    /// <summary>
    /// Each entry takes this screen and a keyframe value and applies it to both bars at once. The
    /// colour and thickness entries clamp the value to 0..1, but the glow entry uses it unclamped.
    /// </summary>
    private DesignKeyframeProcessor<Player> TransformationsActions { get; } = new()
    {
        { DesignableTransformationType.SceneryBorderColor, (screen, val) =>
        {
            // A value of 0 keeps the base colours and 1 gives them lightened by 0.5. Anything
            // outside 0..1 is clamped to the nearest end.
            screen.UpperBar.BorderColour = MathUtils.Lerp(GameColors.Tertiary, GameColors.Tertiary.Lighten(0.5f), Math.Clamp((float)val, 0f, 1f));
            screen.LowerBar.BorderColour = MathUtils.Lerp(GameColors.Primary, GameColors.Primary.Lighten(0.5f), Math.Clamp((float)val, 0f, 1f));
        } },
        { DesignableTransformationType.SceneryBorderRadius, (screen, value) =>
        {
            // Border thickness runs from 3 to 10, so a value of 0.5 gives 6.5.
            screen.UpperBar.BorderThickness = MathUtils.Lerp(3, 10, Math.Clamp((float)value, 0f, 1f));
            screen.LowerBar.BorderThickness = MathUtils.Lerp(3, 10, Math.Clamp((float)value, 0f, 1f));
        } },
        { DesignableTransformationType.SceneryGlow, (screen, value) =>
        {
            // The edge effect fades to the value times 0.3, so a value of 1 gives 0.3. A value
            // above 1 goes beyond that, since it is not clamped here.
            screen.UpperBar.FadeEdgeEffectTo((float)value * 0.3f);
            screen.LowerBar.FadeEdgeEffectTo((float)value * 0.3f);
        } }
    };

    public Bindable<double> MapSpeed { get; set; } = new(1.0);

    private bool _canRestart;

    private bool _leftFrameOperated;
    private Container _loadingContainer;

    private SpriteText _loadingText;
    private bool _passed;

    private bool _rightFrameOperated;
    private int _totalOpportunities;

    private double _animLength;
    private bool _longScoreAnim;

    private bool _designOnScenery;

    /// <summary>
    /// For auto play, BackedScore is the same object as Score, so every write to Score shows
    /// through BackedScore too. A normal play leaves the username null and the user ID empty.
    /// </summary>
    public Player(bool auto, bool debug = false)
    {
        Testing = debug;
        Auto = auto;

        // Only this constructor gives the score a fresh Replay and a play time; the replay
        // constructor sets neither.
        Score = new Score(true)
        {
            Replay = new Replay(),
            PlayTime = DateTime.UtcNow
        };

        if (auto)
        {
            Score.Username = "NorlaRix";
            Score.UserID = "auto";
            BackedScore = Score;
        }
        else
        {
            Score.Username = null;
            Score.UserID = string.Empty;
        }
    }

    /// <summary>
    /// A replay scores into a fresh Score while the recorded score it plays back is kept in
    /// BackedScore.
    /// </summary>
    public Player(Score score)
    {
        IsReplay = true;
        Score = new Score(true);
        BackedScore = score;
    }

    protected bool LevelStarted { get; set; }

    [Resolved]
    private Managers.OverlayManager Overlays { get; set; }

    public double SubdivisionLength { get; set; }

    [Resolved]
    protected GameBase GameBase { get; private set; }

    [Resolved]
    protected Scheduler GameBaseScheduler { get; private set; }

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }

    [Resolved]
    private PluginManager PluginManager { get; set; }

    [Resolved]
    private InputConfigManager InputConfigManager { get; set; }

    [Resolved]
    protected Managers.AudioManager AudioManager { get; private set; }

    [Resolved]
    protected BackgroundManager Background { get; private set; }

    [Resolved]
    protected ModulesOverlay Modules { get; private set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    [Resolved]
    private OnlineClient OnlineClient { get; set; }

    [Resolved]
    private ScoreManager ScoreManager { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    public IRuleset Ruleset { get; private set; }

    public Score Score { get; private set; }

    public Score BackedScore { get; private set; }

    protected Dictionary<InputSettings, bool> HandlingKeys { get; set; } =
        new Dictionary<InputSettings, bool>();

    public List<INote> UpperElements { get; set; } = new();
    public List<INote> LowerElements { get; set; } = new();

    public List<INote> ExpiredElements { get; set; } = new();

    public List<INote> UpperQueue { get; set; } = new(2);
    public List<INote> LowerQueue { get; set; } = new(2);

    protected ManualClock MusicClock { get; set; } = new();
    protected ManualClock ElementsClock { get; set; } = new();

    public BindableDouble ScoreUI { get; set; } = new(0);

    public SongSelection SongSelection { get; private set; }

    public BeatmapDesign BeatmapDesign { get; private set; }

    protected Container LowerStruct { get; set; }

    protected Container UpperStruct { get; set; }

    protected Container IntroContainer { get; set; }

    protected Box Caret { get; set; }

    protected SpriteText Title { get; set; }

    protected SpriteText Artist { get; set; }
    protected Box UpperInd { get; set; }

    protected Box LowerInd { get; set; }

    protected SmoothPath RightLine { get; set; }

    protected SmoothPath LeftLine { get; set; }

    protected Container LeftContainer { get; set; }

    protected Container RightContainer { get; set; }

    protected SpriteText AccuracyInd { get; set; }
    protected SpriteText ScoreLabel { get; set; }

    protected bool HasMiss { get; set; }

    protected Box PauseBG { get; set; }

    protected Beatmap Level { get; set; }

    protected InputManager Input { get; set; }

    public Container LifeBarContainer { get; set; }

    public Container AdditionnalInfoGraph { get; set; }

    public INote NoteTopLeft { get; set; }

    public INote NoteBottomLeft { get; set; }

    public INote NoteTopRight { get; set; }

    public INote NoteBottomRight { get; set; }

    protected float Multiplier { get; set; } = 1;

    protected bool CanHandle { get; set; }

    protected bool FirstNoteHitted { get; set; }

    public bool IsGamePaused { get; set; }
    public bool IsBreak { get; set; }

    public bool IsFailed { get; set; }

    public bool CanPause { get; set; }

    protected bool Testing { get; set; }

    protected double Health { get; set; }

    protected int SongEnd { get; set; }

    /// <summary>
    /// 2f divided by the opportunity count, scaled to the pool: 400 opportunities give 2 / 400 *
    /// 1000000 = 5000 per hit, and HealthDrop is then 10000.
    /// </summary>
    protected int HealthPop => (int)(2f / _totalOpportunities * HEALTH_POOL);

    protected int HealthDrop => HealthPop * HEALTH_VARIANT;

    protected double ReplayLastMs { get; set; }

    /// <summary>
    /// The threshold rises 2.5 percentage points per point of the map's health value from a base of
    /// 70%: a health value of 4 gives (70 + 10) / 100 = 0.80.
    /// </summary>
    protected float ClearTreshold => (70f + Level.Health * 2.5f) / 100f;
    /// <summary>
    /// MapTolerance is fixed at 5, so this is always 0.025 below ClearTreshold: a map health of 4
    /// gives 0.80 - 0.025 = 0.775.
    /// </summary>
    protected float ClearTolerance => ClearTreshold - (10 - MapTolerance) * 0.005f;
    protected float MapTolerance => 5;

    protected Container UpperBar { get; set; }
    protected Container LowerBar { get; set; }

    protected Sample HitEmpty { get; set; }
    protected Sample ComboBreak { get; set; }
    protected Sample FailSound { get; set; }

    protected bool Auto { get; set; }

    public bool IsReplay { get; protected set; }

    protected bool NoMiss { get; set; }

    protected Scheduler MScheduler { get; set; }

    protected Container SkipContainer { get; set; }

    /// <summary>
    /// The task bar may be toggled only during a break, during auto play, or while paused.
    /// </summary>
    public bool CanToggleTaskBar => IsBreak || Auto || IsGamePaused;

    public BindableDouble ReplayRate { get; set; }

    public BindableDouble AudioTime { get; private set; }

    /// <summary>
    /// The value is stored in BCombo, and Score.MaxCombo is raised whenever it is exceeded. Before
    /// the combo text exists (ComboInd is null), only these score values are updated and no
    /// animation starts.
    /// </summary>
    protected int Combo
    {
        get => BCombo;

        set
        {
            BCombo = value;

            if (value > Score.MaxCombo)
                Score.MaxCombo = value;

            if (ComboInd == null)
                return;
            ComboInd.Text = $"{value}x";
            ComboIndOV.Text = $"{value}x";
            ComboIndOV.Alpha = 1;
            // Any pop still running is finished first, so the new scale and fade start from a
            // known state instead of blending with the previous one.
            ComboIndOV.FinishTransforms();
            ComboIndOV.Scale = new Vector2(1.5f);
            ComboIndOV.ScaleTo(Vector2.One, 300, Easing.In);
            ComboIndOV.Alpha = 0.7f;
            ComboIndOV.FadeOut(300, Easing.In);
        }
    }

    /// <summary>
    /// The score is written straight to Score, while ScoreUI only tweens toward it. In long mode
    /// the tween lasts _animLength with no easing; otherwise it takes 300 ms with ease-out.
    /// </summary>
    protected long ScorePts
    {
        get => Score.Scorepts;

        set
        {
            Score.Scorepts = value;
            this.TransformBindableTo(ScoreUI, value, _longScoreAnim ? _animLength : 300, _longScoreAnim ? Easing.None : Easing.Out);
        }
    }

    protected int CurrentCombo { get; set; }

    protected int BCombo { get; set; }

    protected int MaxCombo { get; set; }

    protected SpriteText ComboInd { get; set; }

    protected SpriteText ComboIndOV { get; set; }

    /// <summary>
    /// Setting the same value again does nothing, so the animations run only when the state
    /// changes. Passing runs the clear flash and fades the triangles in. Losing the pass flashes
    /// the life bar red, fades it to spring green and hides the triangles.
    /// </summary>
    public bool Passed
    {
        get => _passed;

        set
        {
            if (value == _passed) return;
            _passed = value;

            if (value)
            {
                ClearAnimation();
                Triangles.FadeIn(500);
            }
            else
            {
                LifeBarContainer.ClearTransforms();
                LifeBarContainer.Colour = Colour4.Red;
                LifeBarContainer.FadeColour(Colour4.SpringGreen, 500);
                Triangles.FadeOut(500);
            }
        }
    }

    protected Sample SliderTickSound { get; set; }

    public Container TimeBar { get; private set; }
    public Container TimeBarContainer { get; private set; }
    protected SpriteText Timer { get; set; }
    protected SpriteText Length { get; set; }

    public bool LinesShown { get; private set; }

    public long StartAt { get; private set; } = 0;
    protected SpriteText ScoreInd { get; set; }

    protected SpriteText Accuracy { get; set; }

    protected Container LifeBar { get; set; }

    public LifeBarTriangleContainer Triangles { get; set; }

    public Container ClearFlash { get; set; }

    protected SpriteText FailScreenText { get; set; }
    protected Container FailScreen { get; set; }
    protected Container PauseScreen { get; set; }

    protected bool IsTaskBarEnabled { get; set; }

    protected bool IsExiting { get; set; }

    protected Box Upper1Indicator { get; set; }
    protected Box Upper2Indicator { get; set; }

    public DesignEngine BackgroundDesignEngine { get; set; }

    public DesignEngine ForegroundDesignEngine { get; set; }

    protected Box Upper3Indicator { get; set; }
    protected Box Upper4Indicator { get; set; }
    protected Box Upper5Indicator { get; set; }

    protected Box Lower1Indicator { get; set; }
    protected Box Lower2Indicator { get; set; }
    protected Box Lower3Indicator { get; set; }
    protected Box Lower4Indicator { get; set; }
    protected Box Lower5Indicator { get; set; }

    public Mods ActiveMods { get; private set; }

    protected List<double> ListAcc { get; set; } = [];
    public BreakAnimation SongBreakAnimations { get; set; }
    protected PlayerTouchArea PlayerTouchArea { get; set; } = new();
    public bool IsCinematic { get; set; }
    public float AudioOffset { get; set; }

    public int FlashReductionLevel { get; set; }
    public long FlashReductionUnix { get; set; }

    [Resolved]
    private Registry Registry {get; set;}

    /// <summary>
    /// Tints the life bar from white to the tertiary colour and plays a flash whose brightness
    /// drops when clears come in quick succession.
    /// </summary>
    private void ClearAnimation()
    {
        LifeBarContainer.ClearTransforms();
        LifeBarContainer.Colour = Colour4.White;
        LifeBarContainer.FadeColour(GameColors.Tertiary, 500);

        // A clear within 20 s of the previous one raises the reduction level by one, up to 5; a
        // later clear resets it to 0. The stamp starts at 0, so the first clear is always at level
        // 0.
        if (FlashReductionUnix + 20000 > DateTimeOffset.Now.ToUnixTimeMilliseconds())
            FlashReductionLevel = Math.Min(FlashReductionLevel + 1, 5);
        else
            FlashReductionLevel = 0;

        // The stamp is renewed after the check, so the 20 s window counts from the last clear. A
        // chain of clears, each within 20 s of the one before, keeps raising the level.
        FlashReductionUnix = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        // Level 0 gives full alpha and level 5 an invisible flash. For example, the third clear in
        // a quick chain is at level 2 and gives 1 - 2/5 = 0.6.
        ClearFlash.Alpha = 1 - FlashReductionLevel / 5f;
        // The flash starts 150 tall and half width. It widens to full width in 100 ms, shrinks to
        // zero height in 300 ms and fades out over 500 ms.
        ClearFlash.Height = 150;
        ClearFlash.ResizeHeightTo(0, 300, Easing.Out);
        ClearFlash.Width = 0.5f;
        ClearFlash.ResizeWidthTo(1, 100, Easing.Out);
        ClearFlash.FadeOut(500);
    }

    /// <summary>
    /// Adds vertices + 1 points to the path, so both ends of the span are included. The interval is
    /// first put in ascending order, and the step is its span divided by the vertex count.
    /// </summary>
    protected void LoadVertexes(SmoothPath path, Vector2 center, Vector2 angleInterval, float radius, uint vertices)
    {
        if (angleInterval.X > angleInterval.Y)
            (angleInterval.Y, angleInterval.X) = (angleInterval.X, angleInterval.Y);
        // For example, an interval of (90, 0) with 3 vertices is swapped to (0, 90), which gives a
        // step of 30 and points at angles 0, 30, 60 and 90.
        var step = (angleInterval.Y - angleInterval.X) / vertices;

        for (uint i = 0; i <= vertices; i++)
            path.AddVertex(MathUtils.GetCircularPosition(radius, center, step * i));
    }

    /// <summary>
    /// Accuracy is the plain mean of every recorded per-hit value, shown with two decimals and a
    /// percent sign.
    /// </summary>
    protected void UpdateAccuracy()
    {
        // The empty case is guarded and gives 0, because Enumerable.Average throws on an empty
        // sequence.
        Score.Accuracy = (float)(ListAcc.Count > 0 ? ListAcc.Average() : 0);
        Accuracy.Text = $"{Score.Accuracy:0.00}%";
    }
}
