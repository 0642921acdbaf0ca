/*
 * Runs the main menu screen, which starts locked behind a "press any key" prompt with an enlarged
 * logo and unlocks on a click, a right-click or an unmapped key to slide in the Play, Edit and
 * Exit buttons and show the modules panel. Load builds every drawable and starts a background task
 * that waits for beatmap sets and then plays a random one. Update pulses the logo layers from the
 * audio's advancement value. In fever it also spins the two edge flashes, and it re-locks the menu
 * after inactivity. The static Locked flag is shared by every instance, and Unlock and Lock check
 * it so each transition runs once. Screen transitions fade, blur and swap the shared background.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.MainMenu;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Screens;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Screens
{
    public partial class MainMenu : Screen
    {
        // Flashes
        private Container _leftFlash;

        /// <summary>
        /// Advancement value from the previous frame. Update uses it for the rotation delta, and a
        /// drop from it marks a wrap that triggers the flash kick and colour swap.
        /// </summary>
        private float _audioAdvancement;
        /// <summary>
        /// The right and left flashes always take opposite colours of this pair.
        /// </summary>
        private readonly Colour4 _colour1 = GameColors.Primary;
        private readonly Colour4 _colour2 = GameColors.Tertiary;
        private Sprite _icon;
        private Sprite _iconBG;

        // Backgrounds
        private Sprite _iconBgov;
        private Sprite _iconBgov2;
        private Container _iconCont;
        /// <summary>
        /// Set from GameBase.UtcTime on every UI event and on resuming.
        /// </summary>
        private long _lastInput;

        // Lock
        public static bool Locked { get; set; } = true;

        private Container _rightFlash;

        // Texts
        private SpriteText _welcome;
        /// <summary>
        /// Replaced with a new panel on each unlock and dismissed on lock.
        /// </summary>
        private ButtonPanelBackground BackPane { get; set; }

        // Buttons
        public Container ButtonContainer { get; set; }

        public AnnouncementsScreen AnnouncementsScreen { get; private set; }
        public MenuVizualiser TopVisualizer { get; private set; }
        public MenuButton Play { get; private set; }
        public MenuButton Editor { get; private set; }
        public MenuButton Exit { get; private set; }
        public NowPlayingMenuTab NowPlayingTab { get; private set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private Updater Updater { get; set; }

        [Resolved]
        private AudioManager AudioManager { get; set; }

        [Resolved]
        private MapManager MapManager { get; set; }

        [Resolved]
        private OverlayManager Overlays { get; set; }

        [Resolved]
        private ModulesOverlay Modules { get; set; }

        [Resolved]
        private BackgroundManager Background { get; set; }

        [Resolved]
        private GameConfigManager GameConfigManager { get; set; }

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            // Runs off the load thread so waiting for beatmap sets does not block it. It polls
            // every 100 ms until at least one set exists.
            Task.Run(() =>
            {
                while (MapManager.BeatmapSets.Count == 0)
                    Task.Delay(100).Wait();

                // With one set the index is 0. Otherwise Next's upper bound is exclusive, so with
                // 4 sets the index is 0, 1 or 2.
                var num = MapManager.BeatmapSets.Count == 1 ? 0 : GameBase.RNG.Next(0, MapManager.BeatmapSets.Count - 1);
                // Recorded before playback starts; the right-click menu's Previous entry checks
                // whether AlreadyPlayed has any entries.
                AudioManager.AlreadyPlayed.Add(MapManager.BeatmapSets[num]);
                AudioManager.StartSong(MapManager.BeatmapSets[num]);
            });

            Overlays.CanShowMessages = true;

            // Additive blending makes the flash brighten what lies behind it. AlwaysPresent keeps
            // it laid out while Update holds its alpha at 0.
            _rightFlash = new Container
            {
                Origin = Anchor.Centre,
                Anchor = Anchor.CentreRight,
                Size = new Vector2(600, 600),
                X = 50,
                Depth = 1,
                AlwaysPresent = true,
                Blending = BlendingParameters.Additive
            };

            _leftFlash = new Container
            {
                Origin = Anchor.Centre,
                Anchor = Anchor.CentreLeft,
                Size = new Vector2(600, 600),
                X = -50,
                Depth = 1,
                AlwaysPresent = true,
                Blending = BlendingParameters.Additive
            };

            // Ten triangles 36° apart cover the full 360°. Each fades from white at its tip to
            // transparent, and the container's Colour tints them.
            for (var i = 0; i < 10; i++)
            {
                _rightFlash.Add(
                    new Triangle
                    {
                        Size = new Vector2(200, 600), Rotation = 36 * i,
                        Anchor = Anchor.Centre, Origin = Anchor.TopCentre,
                        Colour = ColourInfo.GradientVertical(Colour4.White, Colour4.White.Opacity(0))
                    });

                _leftFlash.Add(
                    new Triangle
                    {
                        Size = new Vector2(200, 600), Rotation = 36 * i,
                        Anchor = Anchor.Centre, Origin = Anchor.TopCentre,
                        Colour = ColourInfo.GradientVertical(Colour4.White, Colour4.White.Opacity(0))
                    });
            }

            // Backgrounds
            _icon = new Sprite
            {
                Texture = textures.Get("menu-big-title.png"),
                Depth = 0,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AlwaysPresent = true
            };

            // Layer depths: the lower depth draws in front, so _iconBG (0.1) sits behind _iconBgov
            // (0.09), which sits behind _icon and _iconBgov2 (0).
            _iconBG = new Sprite
            {
                Texture = textures.Get("menu-big-title-bg.png"),
                Depth = 0.1f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AlwaysPresent = true
            };

            _iconBgov = new Sprite
            {
                Texture = textures.Get("menu-big-title-bg-ov.png"),
                Depth = 0.09f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AlwaysPresent = true
            };

            // Starts hidden, but Update sets its alpha again every frame.
            _iconBgov2 = new Sprite
            {
                Texture = textures.Get("menu-big-title-bg-ov2.png"),
                Depth = 0f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AlwaysPresent = true,
                Alpha = 0
            };

            _iconCont = new Container
            {
                Scale = Vector2.One * 0.7f,
                Origin = Anchor.Centre,
                Anchor = Anchor.Centre,
                Size = new Vector2(600, 500),
                Children = new Drawable[]
                {
                    _icon, _iconBG, _iconBgov, _iconBgov2
                }
            };

            _welcome = new SpriteText
            {
                Text = Localisation.Strings.Screens.MainMenuStrings.PressAnyKey, Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Y = -60, Font = new FontUsage("Varela", 100)
            };

            // Replaces the 0.7 from the initializer with 2, the locked-state scale that Lock also
            // animates back to.
            _iconCont.Scale = Vector2.One * 2;

            AddInternal(AnnouncementsScreen = new AnnouncementsScreen { Depth = -1 });
            AddRangeInternal(new Drawable[] { _iconCont, _welcome, _rightFlash, _leftFlash });

            // Rotated 270° so its height runs along the bottom edge; Update sets Height to
            // DrawWidth each frame so it spans the screen.
            AddInternal(TopVisualizer = new MenuVizualiser
            {
                Rotation = 270,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.CentreLeft,
                Height = 1920,
                Width = 540,
                Depth = 1
            });

            // Starts invisible and 500 to the left; Unlock fades it in and slides it to X = 0, and
            // Lock reverses both.
            ButtonContainer = new Container
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Children = new Drawable[]
                {
                    Play = new MenuButton(Localisation.Strings.System.GlobalStrings.Play,
                        new Vector2(-70, 20), new Vector2(680, 120), GameColors.Secondary, Play_OnClick,
                        Anchor.CentreLeft, Anchor.CentreLeft)
                    {
                        Depth = 0.7f, SFontSize = 70
                    },
                    Editor = new MenuButton(Localisation.Strings.System.GlobalStrings.Edit,
                        new Vector2(-30, -110), new Vector2(720, 120), GameColors.Tertiary, Edit_OnClick,
                        Anchor.CentreLeft, Anchor.CentreLeft)
                    {
                        Depth = 0.7f, SFontSize = 70
                    },
                    Exit = new MenuButton(Localisation.Strings.System.GlobalStrings.Exit,
                        new Vector2(10, -240), new Vector2(760, 120), GameColors.Primary, () => ScreenExtensions.Exit(this),
                        Anchor.CentreLeft, Anchor.CentreLeft)
                    {
                        Depth = 0.7f, SFontSize = 70
                    }
                },
                AutoSizeAxes = Axes.Both,
                Alpha = 0,
                X = -500
            };

            AddInternal(ButtonContainer);
            AddInternal(NowPlayingTab = new NowPlayingMenuTab { Depth = -2, Y = -30, X = -20 });
        }

        /// <summary>
        /// With no beatmap sets installed, it opens the beatmap manager module and shows a
        /// 5000-duration warning instead of pushing the editor selection.
        /// </summary>
        public void Edit_OnClick()
        {
            if (MapManager.BeatmapSets.Count == 0)
            {
                Modules.OpenModule(Modules.BeatmapManager);
                Overlays.ShowAlert(
                    Localisation.Strings.Screens.MainMenuStrings.NoBeatmapInstalled,
                    duration: 5000, type: NotificationType.Warning);
                return;
            }

            this.Push(new EditorSelection());
        }

        protected override void Update()
        {
            base.Update();
            // If the eased advancement is 0, alpha is 1; if it is 1, alpha is 0.8.
            _iconBG.Alpha = (float)(1 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.2);

            // Scale shrinks from 1.01 at an eased value of 0 to 1.00 at an eased value of 1.
            _iconBG.Scale = _iconBgov.Scale = Vector2.One + Vector2.One *
                (float)(0.01 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.01);

            // Moves opposite to the layers above, from 0.99 at an eased value of 0 to 1.00 at 1.
            _iconBgov2.Scale = Vector2.One - Vector2.One *
                (float)(0.01 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.01);

            // Only visible in fever, fading from 0.5 to 0 as the eased advancement goes from 0 to
            // 1.
            _iconBgov.Alpha = AudioManager.IsFever
                ? 0.5f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.5f
                : 0f;

            _iconBgov2.Alpha = (float)(1 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.2);

            TopVisualizer.Height = DrawWidth;

            // Re-locks when the menu is unlocked, GameBase.LastActive is more than 20000 behind
            // GameBase.UtcTime, and the modules background is fully transparent.
            if (!Locked && GameBase.UtcTime - GameBase.LastActive > 20000 && Modules.Background.Alpha == 0)
                Lock();

            if (!Locked)
            {
                _rightFlash.Alpha = 0;
                _leftFlash.Alpha = 0;
            }
            else
            {
                if (AudioManager.IsFever)
                {
                    // Turns each flash by the change in advancement since the last frame, so the
                    // spin follows the track's progress.
                    _rightFlash.Rotation += AudioManager.GetAdvancement() - _audioAdvancement;
                    _leftFlash.Rotation += AudioManager.GetAdvancement() - _audioAdvancement;
                    _rightFlash.Alpha = (float)(1 - AudioManager.GetAdvancement() * 0.4);
                    _leftFlash.Alpha = (float)(1 - AudioManager.GetAdvancement() * 0.4);
                    // A smaller value than last frame means the advancement wrapped. That adds a
                    // 5° kick and picks colours from whether AudioTime / BpmLength modulo 2
                    // exceeds 1.
                    if (_audioAdvancement > AudioManager.GetAdvancement())
                    {
                        _rightFlash.Rotation += 5;
                        _leftFlash.Rotation += 5;
                        _rightFlash.Colour = AudioManager.AudioTime / AudioManager.BpmLength % 2 > 1
                            ? _colour1
                            : _colour2;
                        _leftFlash.Colour = AudioManager.AudioTime / AudioManager.BpmLength % 2 > 1
                            ? _colour2
                            : _colour1;
                    }
                }
                else
                {
                    _rightFlash.Alpha = 0;
                    _leftFlash.Alpha = 0;
                }

                // While locked, keeps a bound background video at the audio position.
                if (Background.VideoBinded)
                    Background.Video.PlaybackPosition = AudioManager.AudioTime;
            }

            // Must stay last so the delta and wrap checks above compare against the previous
            // frame's value.
            _audioAdvancement = AudioManager.GetAdvancement();
        }

        protected override bool OnMouseMove(MouseMoveEvent e)
        {
            // Parallax: each layer moves by the cursor's offset from (960, 540) times its own
            // factor. A cursor at X = 1260 shifts _iconBgov2 by 4.5, _icon by 3, and _iconBgov and
            // _iconBG by 1.5.
            _iconBgov2.X = (e.MousePosition.X - 960) * 0.015f;
            _iconBgov2.Y = (e.MousePosition.Y - 540) * 0.015f;
            _iconBgov.X = (e.MousePosition.X - 960) * 0.005f;
            _iconBgov.Y = (e.MousePosition.Y - 540) * 0.005f;
            _iconBG.X = (e.MousePosition.X - 960) * 0.005f;
            _iconBG.Y = (e.MousePosition.Y - 540) * 0.005f;
            _icon.X = (e.MousePosition.X - 960) * 0.01f;
            _icon.Y = (e.MousePosition.Y - 540) * 0.01f;


            return base.OnMouseMove(e);
        }

        /// <summary>
        /// Locked is cleared at once, so repeated input before the scheduled block runs returns
        /// early instead of queueing it again.
        /// </summary>
        protected void Unlock()
        {
            if (!Locked)
                return;

            Locked = false;
            this.Schedule(() =>
            {
                _iconCont.FinishTransforms();
                _welcome.ClearTransforms();
                _welcome.FadeOut(300);
                Background.FadeIn(300);
                _iconCont.ScaleTo(Vector2.One * 0.8f, 700, Easing.OutElastic);
                // Switching the anchor to CentreLeft with X at half the scaled width keeps the
                // logo near the screen centre before it moves to (350, -250).
                _iconCont.Anchor = Anchor.CentreLeft;
                _iconCont.X = GameBase.ScaledWidth / 2f;
                _iconCont.MoveToX(350, 300, Easing.OutQuint);
                _iconCont.MoveToY(-250, 300, Easing.OutQuint);
                AnnouncementsScreen.FadeIn(500, Easing.Out);
                TopVisualizer.Alpha = 0;
                Modules.Show();
                // Any earlier panel is expired before a new one is added, so only one
                // ButtonPanelBackground is added per unlock.
                BackPane?.Expire();
                AddInternal(BackPane = new ButtonPanelBackground
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Depth = 1
                });
            });

            // The button slide runs right away, while the logo and panel changes above wait for
            // the scheduled block.
            _iconCont.FinishTransforms();
            ButtonContainer.FadeIn(300);
            ButtonContainer.MoveToX(0, 400, Easing.Out);
        }

        protected void Lock()
        {
            if (Locked)
                return;

            Locked = true;
            this.Schedule(() =>
            {
                _iconCont.ScaleTo(Vector2.One * 2, 400, Easing.Out);
                _iconCont.Anchor = Anchor.Centre;
                // Re-expresses the unlocked position (350, -250) relative to the centre anchor, so
                // MoveTo(Vector2.Zero) animates from where the logo already was.
                _iconCont.X = -GameBase.ScaledWidth / 2f + 350;
                _iconCont.Y = -250;
                _iconCont.MoveTo(Vector2.Zero, 400, Easing.OutQuint);
                AnnouncementsScreen.FadeOut(500, Easing.Out);
                ButtonContainer.FadeOut(300);
                ButtonContainer.MoveToX(-500, 400, Easing.Out);
                BackPane?.Dismiss();
                TopVisualizer.Alpha = 1;
                Modules.Hide();
                _welcome.FadeIn(300);
            });
        }

        /// <summary>
        /// Every UI event passing through the screen records its time before normal handling.
        /// </summary>
        protected override bool Handle(UIEvent e)
        {
            _lastInput = GameBase.UtcTime;
            return base.Handle(e);
        }

        /// <summary>
        /// Any click unlocks, then still goes to base handling.
        /// </summary>
        protected override bool OnClick(ClickEvent e)
        {
            if (Locked)
                Unlock();
            return base.OnClick(e);
        }

        /// <summary>
        /// Same guard as Edit_OnClick; with beatmap sets present it pushes song selection.
        /// </summary>
        private void Play_OnClick()
        {
            if (MapManager.BeatmapSets.Count == 0)
            {
                Modules.OpenModule(Modules.BeatmapManager);
                Overlays.ShowAlert(
                    Localisation.Strings.Screens.MainMenuStrings.NoBeatmapInstalled,
                    duration: 5000, type: NotificationType.Warning);
                return;
            }

            this.Push(new SongSelection());
        }

        /// <summary>
        /// A right-click unlocks if needed and opens an audio context menu at the cursor, then
        /// returns true so no other handler gets the press. Previous is conditioned on
        /// AlreadyPlayed having entries and Stop on audio running.
        /// </summary>
        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if (e.Button == MouseButton.Right)
            {
                if (Locked)
                    Unlock();

                GameBase.ShowContextMenu(new List<IContextableItem>
                {
                    new ContextableButton(AudioManager.IsRunning
                            ? Localisation.Strings.System.GlobalStrings.AudioPause
                            : Localisation.Strings.System.GlobalStrings.Play,
                        () => { AudioManager.Pause(); },
                        icon: AudioManager.IsRunning ? FontAwesome.Solid.Pause : FontAwesome.Solid.Play),
                    new ContextableButton(Localisation.Strings.System.GlobalStrings.AudioPrevious,
                        () => { AudioManager.Prev(); },
                        AudioManager.AlreadyPlayed.Count > 0,
                        icon: FontAwesome.Solid.Backward),
                    new ContextableButton(Localisation.Strings.System.GlobalStrings.Next,
                        () => { AudioManager.Next(); },
                        icon: FontAwesome.Solid.Forward),
                    new ContextableButton(Localisation.Strings.System.GlobalStrings.AudioStop,
                        () => { AudioManager.Stop(); }, AudioManager.IsRunning, icon: FontAwesome.Solid.Square)
                }, e.ScreenSpaceMousePosition);

                return true;
            }

            return base.OnMouseDown(e);
        }

        public override void OnSuspending(ScreenTransitionEvent next)
        {
            // With no current difficulty, it starts the first beatmap set, because the scheduled
            // block below reads CurrentDiff.BackgroundPath.
            if (MapManager.CurrentDiff == null)
                AudioManager.StartSong(MapManager.BeatmapSets[0], true, true);

            Schedule(() =>
            {
                Background.FadeTo(0.7f, 300);
                Background.SwitchBackground(MapManager.CurrentDiff.BackgroundPath, 300);
            });

            // Dims to 0.7 at once; blur to 20 is applied only when the Shaders setting is on.
            Background.FadeTo(0.7f, 300);

            if (GameConfigManager.Get<bool>(MainSettings.Shaders))
                Background.BlurTo(Vector2.One * 20, 300);

            this.FadeOut(300);
        }

        /// <summary>
        /// Restores what OnSuspending changed: full opacity, no blur and the default background. It
        /// also starts the updater in a long-running task.
        /// </summary>
        public override void OnResuming(ScreenTransitionEvent e)
        {
            TaskUtils.LongRun<Task>(Updater.PerformUpdate);

            // Resets the input time so a return from another screen starts a fresh idle period.
            _lastInput = GameBase.UtcTime;

            Background.FadeTo(1f, 300);

            if (GameConfigManager.Get<bool>(MainSettings.Shaders))
                Background.BlurTo(Vector2.Zero, 300);

            Background.SetDefaultBackground(300);
            // Finishing transforms first stops a running fade, then Hide makes the tab hidden at
            // once.
            NowPlayingTab.FinishTransforms();
            NowPlayingTab.Hide();
            this.FadeIn(300);
            base.OnResuming(e);
        }

        public override void OnEntering(ScreenTransitionEvent e)
        {
            Schedule(() =>
            {
                Background.Alpha = 1;

                GameBase.DebugBar.FadeIn(500);
                Background.SetDefaultBackground(300);
                // Shows the now-playing tab briefly: a 100 fade-in, then a 5000 InQuint fade-out.
                NowPlayingTab.FadeIn(100).Then().FadeOut(5000, Easing.InQuint);
            });
        }

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            // Keys pressed with Ctrl, Shift or Alt are ignored and left unhandled.
            if (e.ControlPressed || e.ShiftPressed || e.AltPressed) return false;

            switch (e.Key)
            {
                case Key.Escape:
                    // Escape while locked requests exit unless one is already under way; when
                    // unlocked, Lock runs instead, since it returns early if already locked.
                    if (Locked && !this.GameBase.IsExiting)
                    {
                        this.GameBase.RequestExit();
                    }
                    Lock();
                    break;

                case Key.F1:
                    AudioManager.Prev(true);
                    // Scheduled so the tab animation runs on the next update after the track
                    // change.
                    Schedule(OnMusicChange);
                    break;

                case Key.F2:
                    AudioManager.Pause(true);
                    break;

                case Key.F3:
                    AudioManager.Play(true);
                    break;

                case Key.F4:
                    AudioManager.Stop(true);
                    break;

                case Key.F5:
                    AudioManager.Next(true);
                    // Same as F1: the tab flash follows the track change.
                    Schedule(OnMusicChange);
                    break;

                case Key.Enter:
                case Key.P:
                    Play_OnClick();
                    break;

                case Key.E:
                    Edit_OnClick();
                    break;

                // Any other key unlocks; the method still returns false, so keys are never
                // consumed here.
                default:
                    Unlock();
                    break;
            }

            return false;
        }

        /// <summary>
        /// Clears the tab's pending transforms and restarts the flash, so quick track changes
        /// restart the 5000 fade-out from full opacity.
        /// </summary>
        public void OnMusicChange()
        {
            Schedule(() =>
            {
                NowPlayingTab.ClearTransforms();
                NowPlayingTab.ClearTransforms();
                NowPlayingTab.FadeIn(100).Then().FadeOut(5000, Easing.InQuint);
            });
        }
    }
}
