/*
 * Plays an animated intro. It builds a grid of alternately flipped triangles inside a buffered
 * container over a background box, pulses the grid outward from the screen centre and grows a
 * logo. It then shows either a seizure warning with a Proceed button or a short intro text. Both
 * branches end with Crush, which shrinks and fades the triangles in a wave, and Transition, which
 * pushes the next screen under a colour overlay. Pulse, Crush and OnResuming all read Quads, BG
 * and _bufferedContainer, which only DoIntro creates, so DoIntro must run first from OnEntering.
 */
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osuTK;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Shapes;
using System;
using System.Collections.Generic;

namespace NorlaRix.Game.UI.Screens
{
    public class IntroAnim : Screen
    {
        /// <summary>
        /// Side length of each grid sprite and the vertical spacing between rows, in pixels.
        /// </summary>
        private const float VECTOR_SIZE = 200;
        /// <summary>
        /// Indexed as [column][row], with QuadCountX columns of QuadCountY sprites each, so every
        /// loop over the grid must use the same two counts.
        /// </summary>
        public List<List<QuadrilaterSprite>> Quads { get; private set; }

        private BufferedContainer _bufferedContainer;

        private int? _quadCountX;

        /// <summary>
        /// Computed on first read and then cached, so later changes to ScaledWidth do not change
        /// the column count.
        /// </summary>
        public int QuadCountX
        {
            get
            {
                int count = _quadCountX ?? 0;
                if (_quadCountX is null)
                {
                    // Columns are only Step (half a sprite) apart, so the count is doubled, plus
                    // three. For example, a width of 1920 gives 1920 / 200 = 9, then 9 * 2 + 3 =
                    // 21 columns, which reach x = 2000.
                    count = (int)(ScaledWidth / (VECTOR_SIZE)) * 2 + 3;
                    _quadCountX = count;
                    return count;
                }
                return count;
            }
        }
        private int? _quadCountY;

        public int QuadCountY
        {
            get
            {
                int count = _quadCountY ?? 0;
                if (_quadCountY is null)
                {
                    // For example, a height of 1080 gives 1080 / 200 = 5, then 5 + 2 = 7 rows,
                    // which reach y = 1200. The centred origin puts half of the first row above
                    // the top edge.
                    count = (int)(ScaledHeight / (VECTOR_SIZE)) + 2;
                    _quadCountY = count;
                    return count;
                }
                return count;
            }
        }
        /// <summary>
        /// Horizontal spacing is half the sprite width, so neighbouring triangles pointing opposite
        /// ways interlock instead of leaving gaps.
        /// </summary>
        public float Step => 100;

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private ModulesOverlay Modules { get; set; }

        [Resolved]
        private BackgroundManager Background { get; set; }

        [Resolved]
        private FrameworkConfigManager FrameworkConfigManager { get; set; }

        public string EpilepsyString
        {
            get { return "WARNING: Seizure Warning. The Game may contain flashing lights, images, and other luminous stimulations which may induce epileptic seizures in certain individuals. If you or anyone in your household has an epileptic condition, please consult your doctor before playing any Game. If you experience dizziness, altered vision, eye or muscle twitches, loss of awareness, disorientation, any involuntary movement, or convulsions while playing, please immediately discontinue playing the Game and consult your doctor."; }
        }
        /// <summary>
        /// Read from settings in DoIntro. It chooses the darker background and the warning branch
        /// over the plain intro text.
        /// </summary>
        public bool ShowEpilepsy { get; set; }

        [Resolved]
        private TextureStore Textures { get; set; }

        [Resolved]
        private GameConfigManager GameConfigManager { get; set; }

        [Resolved]
        private OverlayManager Overlays { get; set; }

        [Resolved]
        private Managers.AudioManager AudioManager { get; set; }

        public Box BG { get; private set; }

        public float ScaledWidth => GameBase.ScaledWidth;
        public float ScaledHeight => GameBase.ScaledHeight;
        public Screen Next { get; set; }

        /// <summary>
        /// Hides the modules overlay, the background and the debug bar, so that only this screen's
        /// drawables are visible.
        /// </summary>
        private void DoIntro()
        {
            Modules.InstantHide();
            Background.Alpha = 0f;

            GameBase.DebugBar.Alpha = 0f;

            Quads = [];
            ShowEpilepsy = GameConfigManager.Get<bool>(MainSettings.WarnEpilepsy);

            AddInternal(_bufferedContainer = new BufferedContainer {RelativeSizeAxes = Axes.Both});

            // isRotated flips on every row, and at the start of each column it is reset to
            // isInverted, which flips on every column. As a result, a sprite is rotated exactly
            // when x + y is odd, giving a checkerboard.
            var isInverted = false;
            var isRotated = false;
            _bufferedContainer.Add(BG = new Box { RelativeSizeAxes = Axes.Both, Depth = 1 });
            if (ShowEpilepsy)
                BG.Colour = Colour4.DarkGray.Darken(1);
            for (var x = 0; x < QuadCountX; x++)
            {
                Quads.Add([]);
                for (var y = 0; y < QuadCountY; y++)
                {
                    // The last two corners coincide, so the shape is a triangle with its apex at
                    // the bottom centre. The 180° rotation turns it apex-up.
                    var q = new Quad(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1f), new Vector2(0.5f, 1));
                    Quads[x].Add(new QuadrilaterSprite(q)
                    {
                        Size = new Vector2(VECTOR_SIZE),
                        Position = new Vector2(x * Step, y * VECTOR_SIZE),
                        Origin = Anchor.Centre,
                        Rotation = isRotated ? 180 : 0,
                        Colour = Colour4.Black,
                        Depth = 0.5f
                    });

                    _bufferedContainer.Add(Quads[x][y]);
                    isRotated = !isRotated;
                }
                isInverted = !isInverted;
                isRotated = isInverted;
            }

            // Starts at a tenth of its size and fully transparent, and stays hidden until the
            // delayed grow below.
            Sprite ddLogo = new()
            {
                Texture = Textures.Get("menu-big-title.png"),
                Depth = 0,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Size = new Vector2(700, 584),
                Scale = new Vector2(0.1f),
                Alpha = 0
            };
            AddInternal(ddLogo);
            // At 3300 ms the logo grows over 700 ms. Once it is done, the grid container is
            // hidden, leaving only BG behind the logo.
            Scheduler.AddDelayed(() =>
            {
                ddLogo.FadeIn(700, Easing.Out);
                ddLogo.ScaleTo(1, 700, Easing.Out).Then().Schedule(()=> _bufferedContainer.Hide());
            }, 3300); 

            // Warning branch, at 5500 ms: the logo moves up, shrinks and recolours, the warning
            // text fades in beneath it, and after that the Proceed button appears.
            if (ShowEpilepsy)
                Scheduler.AddDelayed(() =>
                {
                    ddLogo.FadeColour(GameColors.Secondary, 1000, Easing.InOutQuint);
                    ddLogo.MoveToY(-250, 2000, Easing.InOutQuint);
                    ddLogo.ScaleTo(0.7f, 1000, Easing.InOutQuint);
                    var text = new TextFlowContainer (s =>
                    {
                        s.Font = new FontUsage("Varela", 30);
                    })
                    {
                        // The seizure warning and the localised intro text are shown together,
                        // separated by a blank line.
                        Text = LocalisableString.Format("{0}\n\n{1}", EpilepsyString, MainMenuStrings.IntroText),
                        Width = 900,
                        Alpha = 0,
                        Depth = -1,
                        Y = VECTOR_SIZE,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        TextAnchor = Anchor.Centre,
                        AutoSizeAxes = Axes.Y
                    };
                    AddInternal(text);
                    text.MoveToY(100, 2000, Easing.InOutQuint);
                    text.FadeIn(2000, Easing.InOutQuint).Then().Schedule(()=>
                    {
                        ddLogo.FlashColour(Colour4.White, 1000, Easing.None);
                        // Declared before construction so that the click callback can fade out the
                        // button it belongs to.
                        UIButton but = null;
                        but = new UIButton("Proceed", new Vector2(0, -100), new Vector2(500, 50), GameColors.Secondary, ()=> 
                        {
                            // On Proceed, the next screen becomes SetupScreen and the crush wave
                            // starts from the cursor. Clearing WarnEpilepsy makes the next launch
                            // take the plain-text branch.
                            BG.Colour = GameColors.Background;
                            Next = new SetupScreen();
                            Crush(GameBase.Cursor.CursorContainer.Position);
                            text.FadeOut(100, Easing.None);
                            ddLogo.FadeOut(100, Easing.None);
                            but.FadeOut(0, Easing.None);
                            GameConfigManager.SetValue(MainSettings.WarnEpilepsy, false);
                            Transition();
                        }, Anchor.BottomCentre, Anchor.BottomCentre);

                        but.Alpha = 0;
                        AddInternal(but);

                        but.FadeIn(300, Easing.Out);
                    });
                }, 5500);
            else
                Scheduler.AddDelayed(() =>
                {
                    // Plain branch, at 4000 ms: the intro text slides up from below the bottom
                    // edge. 3500 ms later (7500 ms in total), the grid crushes from the centre and
                    // the transition starts.
                    TextFlowContainer text = new(s =>
                    {
                        s.Font = new FontUsage("Varela", 40);
                    })
                    {
                        Text = MainMenuStrings.IntroText,
                        Width = 1200,
                        Alpha = 0,
                        Depth = -1,
                        Y = 100,
                        Anchor = Anchor.BottomCentre,
                        Origin = Anchor.BottomCentre,
                        TextAnchor = Anchor.Centre,
                        Height = VECTOR_SIZE
                    };
                    AddInternal(text);
                    text.FadeIn(1000, Easing.None);
                    text.MoveToY(-100, 1000, Easing.OutQuint);
                    Scheduler.AddDelayed(() =>
                    {
                        ddLogo.FadeOut(400, Easing.None);
                        text.FadeOut(400, Easing.None);
                        Crush(new Vector2(ScaledWidth / 2, ScaledHeight / 2));
                        Transition();
                    }, 3500);
                }, 4000);

            // Fires at 3000 ms, so the pulse wave is already running when the logo starts growing
            // at 3300 ms.
            Scheduler.AddDelayed(() =>
            {
                Pulse(new Vector2(ScaledWidth / 2, ScaledHeight / 2));
            }, 3000);
        }
        /// <summary>
        /// Each sprite is delayed by its Manhattan distance from center divided by 3, so the wave
        /// spreads as a diamond. For example, with center at (960, 540), the sprite at (0, 0)
        /// starts after (960 + 540) / 3 = 500 ms, dips to 180 px and returns to 200 px. BG cycles
        /// through three colours over 900 ms.
        /// </summary>
        public void Pulse(Vector2 center)
        {
            _bufferedContainer.Show();
            BG.FadeColour(GameColors.Primary, 300, Easing.None).Then()
                .FadeColour(GameColors.Tertiary, 300, Easing.None).Then()
                .FadeColour(Colour4.White, 300, Easing.None);
            for (var x = 0; x < QuadCountX; x++)
            {
                for (var y = 0; y < QuadCountY; y++)
                {
                    QuadrilaterSprite sp = Quads[x][y];
                    Vector2 p = new(x * Step, y * VECTOR_SIZE);
                    Vector2 r = new(Math.Abs(center.X - p.X), Math.Abs(center.Y - p.Y));
                    Scheduler.AddDelayed(() =>
                    {
                        sp.ResizeTo(new Vector2(180), 100, Easing.Out).Then().ResizeTo(new Vector2(VECTOR_SIZE), 300, Easing.In);
                    }, (r.X + r.Y) / 3);
                }
            }
        }
        /// <summary>
        /// Uses the same distance-based delay as Pulse, but each sprite shrinks to 100 px and fades
        /// out over 400 ms, uncovering BG's current colour.
        /// </summary>
        public void Crush(Vector2 center)
        {
            _bufferedContainer.Show();
            for (var x = 0; x < QuadCountX; x++)
            {
                for (var y = 0; y < QuadCountY; y++)
                {
                    QuadrilaterSprite sp = Quads[x][y];
                    Vector2 p = new(x * Step, y * VECTOR_SIZE);
                    Vector2 r = new(Math.Abs(center.X - p.X), Math.Abs(center.Y - p.Y));
                    Scheduler.AddDelayed(() =>
                    {
                        sp.ResizeTo(new Vector2(100), 400, Easing.Out);
                        sp.FadeOut(400, Easing.Out);
                    }, (r.X + r.Y) / 3);
                }
            }
        }
        protected override void Update()
        {
            base.Update();
        }
        /// <summary>
        /// Waits 1200 ms so the crush wave can play out. For a 1920×1080 area and a centre crush,
        /// the farthest sprite finishes near 567 + 400 = 967 ms. If no branch set Next, MainMenu is
        /// used. A full-screen box in BG's colour covers the screen change, then fades out once the
        /// new screen reports that loading is complete.
        /// </summary>
        public void Transition()
        {
            Scheduler.AddDelayed(() =>
            {
                Next ??= new MainMenu();
                var overlay = new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = BG.Colour,
                };
                Overlays.Add(overlay);
                Next.OnLoadComplete += (dr) =>
                {
                    overlay.FadeOut(1000);
                };
                this.Push(Next);
            }, 1200);
        }
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }
        /// <summary>
        /// The intro is built before the base handler runs, so the grid exists before anything else
        /// on this screen happens.
        /// </summary>
        public override void OnEntering(ScreenTransitionEvent e)
        {
            DoIntro();
            base.OnEntering(e);
        }
        public override bool OnExiting(ScreenExitEvent next)
        {
            return base.OnExiting(next);
        }
        /// <summary>
        /// Runs when a pushed screen returns here. It replays the grid regrowing on a white
        /// background, fades the current track's volume out and exits the game after 2000 ms.
        /// </summary>
        public override void OnResuming(ScreenTransitionEvent e)
        {
            _bufferedContainer.Show();
            BG.Colour = Colour4.White;
            Modules.InstantHide();

            Vector2 center = new(ScaledWidth / 2, ScaledHeight / 2);
            for (var x = 0; x < QuadCountX; x++)
            {
                for (var y = 0; y < QuadCountY; y++)
                {
                    QuadrilaterSprite sp = Quads[x][y];
                    Vector2 p = new(x * Step, y * VECTOR_SIZE);
                    // The delay is (1920 - distance) / 2, so far sprites regrow first and the wave
                    // closes in on the centre. For example, the centre sprite waits 960 ms, while
                    // the sprite at (0, 0) with distance 1500 waits 210 ms.
                    Vector2 r = new(Math.Abs(center.X - p.X), Math.Abs(center.Y - p.Y));
                    Scheduler.AddDelayed(() =>
                    {
                        sp.ResizeTo(new Vector2(VECTOR_SIZE), 400, Easing.InCubic);
                        sp.FadeIn(400, Easing.InCubic);
                    }, (1920 - (r.X + r.Y)) / 2);
                }
            }
            // Exits on the same 2000 ms timescale as the volume fade below.
            Scheduler.AddDelayed(GameBase.Exit, 2000);
            // This bindable starts at the effect volume and fades only this track's volume.
            BindableDouble bass = new(FrameworkConfigManager.Get<double>(FrameworkSetting.VolumeEffect));
            // Reaches zero over 2000 ms, the same time as the exit scheduled above, so the track
            // is silent when the game closes.
            this.TransformBindableTo(bass, 0, 2000, Easing.InCubic);

            (AudioManager ?.CurrentTrack as ITrack)?.AddAdjustment(AdjustableProperty.Volume, bass);
        }
    }
}
