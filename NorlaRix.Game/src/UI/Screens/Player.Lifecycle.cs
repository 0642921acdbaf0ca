/*
 * Runs the play screen's lifecycle: resuming from pause, giving feedback on misses, setting the
 * starting state on entry and undoing audio changes on exit. Resume works through scheduled
 * callbacks that switch CanPause, CanHandle and IsGamePaused at set delays, so play and pausing
 * come back in a fixed order. Entering hides HUD parts and moves the title, artist and upper and
 * lower structs away from their normal places. MusicScheduler puts a framed clock over a manual
 * clock, so callbacks queued on its scheduler follow that clock instead of the screen's clock.
 */
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.System;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Audio;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osu.Framework.Threading;
using osu.Framework.Timing;
using osuTK.Graphics;
using osuTK.Input;

namespace NorlaRix.Game.UI.Screens;

public partial class Player : Screen
{
    public void Resume()
    {
        // Returns early when CanPause is false. The flag is cleared straight after, so calling
        // Resume again during the countdown does nothing.
        if (!CanPause)
            return;

        PauseBG.FadeOut(100, Easing.InOutCirc);
        PauseScreen.FadeOut(100, Easing.InOutCirc);

        CanPause = false;

        // Outside a break, a "Ready" alert with a sound shows at 0, 1000 and 2000 ms, counting 3,
        // 2, 1. Audio resumes at 3000 ms, and pausing is allowed again at 4000 ms, one second
        // after play continues.
        if (!IsBreak)
        {
            Overlays.ShowAlert(LocalisableString.Format("{0} : 3", GlobalStrings.Ready), 1000);
            HitEmpty.Play();
            Scheduler.AddDelayed(() =>
            {
                Overlays.ShowAlert(LocalisableString.Format("{0} : 2", GlobalStrings.Ready), 1000);
                HitEmpty.Play();
            }, 1000);
            Scheduler.AddDelayed(() =>
            {
                Overlays.ShowAlert(LocalisableString.Format("{0} : 1", GlobalStrings.Ready), 1000);
                HitEmpty.Play();
            }, 2000);
            Scheduler.AddDelayed(() =>
            {
                if (PlatformProvider.Platform == Enums.Platform.Mobile)
                {
                    PlayerTouchArea.Show();
                }

                // The frequency adjustment starts at 0 and is moved to 1 over 100 ms, so the track
                // speeds up from a stop instead of starting at full rate. When the move finishes,
                // the adjustment is removed because a factor of 1 no longer changes anything.
                var deflate = new BindableDouble(0);
                CanHandle = false;
                IsGamePaused = true;
                CanPause = false;
                this.TransformBindableTo(deflate, 1, 100, Easing.In)
                    .OnComplete(_ => { AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, deflate); });
                AudioManager.Resume();

                AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, deflate);

                CanHandle = true;
                IsGamePaused = false;
                Modules.Hide();
            }, 3000);

            Scheduler.AddDelayed(() => { CanPause = true; }, 4000);
        }
        else
        {
            // A break has no countdown. Audio resumes on the next scheduler pass, and pausing is
            // allowed again after 1000 ms.
            Scheduler.Add(() =>
            {
                var deflate = new BindableDouble(0);
                CanHandle = false;
                IsGamePaused = true;
                CanPause = false;
                this.TransformBindableTo(deflate, 1, 100, Easing.In)
                    .OnComplete(_ => { AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, deflate); });
                AudioManager.Resume();

                AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, deflate);

                CanHandle = true;
                IsGamePaused = false;
            });
            Scheduler.AddDelayed(() => { CanPause = true; }, 1000);
        }

        PluginManager.SdkInvoke(sdk => sdk.OnPlayResumed);
    }

    protected void MissEffects()
    {
        // With NoMiss, the first miss sets health to zero and schedules Fail instead of the usual
        // feedback. The IsFailed check stops later misses from scheduling Fail again.
        if (NoMiss && !IsFailed)
        {
            Health = 0;
            Schedule(Fail);
            return;
        }

        HasMiss = true;
        // FinishTransforms ends any colour fade left from an earlier miss, so each bar jumps to
        // the miss colour and then fades back to white over 500 ms.
        LowerBar.FinishTransforms();
        LowerBar.Colour = GameColors.MissColor;
        LowerBar.FadeColour(Color4.White, 500);
        UpperBar.FinishTransforms();
        UpperBar.Colour = GameColors.MissColor;
        UpperBar.FadeColour(Color4.White, 500);
        // No combo-break sound plays after failing or while input is not handled.
        if (!IsFailed && CanHandle)
            ComboBreak.Play();
    }

    public override void OnEntering(ScreenTransitionEvent last)
    {
        // Stays null when the previous screen is not a SongSelection.
        SongSelection = last.Last as SongSelection;
        GameBase.DebugBar.FadeOut(500);
        // Replays and auto play also send a "watching" online presence with the beatmap id.
        if (IsReplay || Auto)
        {
            GameBase.Title = $"Watching {Score.Username} Playing {Level.Set.Artist} - {Level.Set.Title} ({Level.DifficultyName})";
            OnlineClient.SelfPresence.Activity = "Watching " + Score.Username + " Playing a map";
            OnlineClient.SelfPresence.BeatmapActivity = Level.BeatmapId;
            OnlineClient.SetPresence();
        }
        else
            GameBase.Title = $"Playing {Level.Set.Artist} - {Level.Set.Title} ({Level.DifficultyName})";

        UpperStruct.Alpha = 0;
        LowerStruct.Alpha = 0;
        LowerStruct.Y = 100;
        UpperStruct.Y = -100;
        Title.X = Title.Width;
        Artist.X = -Artist.Width;

        IntroContainer.Height = 0;
        Caret.Height = 0;

        UpperInd.Alpha = 0;
        LowerInd.Alpha = 0;
        ComboInd.Alpha = 0;
        ComboIndOV.Alpha = 0;
        Timer.Alpha = 0;
        Length.Alpha = 0;

        base.OnEntering(last);
    }

    protected override void LoadComplete()
    {
        base.LoadComplete();
        // FinishLoading runs only if this is the current screen and gets the earlier of the first
        // upper and lower element offsets. Both lists need at least one element, or First throws.
        if (this.IsCurrentScreen())
            FinishLoading(Math.Min(UpperElements.First().Offset, LowerElements.First().Offset));
    }

    public override bool OnExiting(ScreenExitEvent next)
    {
        IsExiting = true;
        if (!Testing)
            AudioManager.Play();
        // Removing the replay rate and map speed adjustments brings the track back to normal speed
        // after leaving. Any failure while removing MapSpeed is ignored.
        if (ReplayRate is not null)
        {
            AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, ReplayRate);
            ReplayRate = null;
        }

        GameBase.Parralax = true;

        Background.UnBindVideo();
        try
        {
            AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, MapSpeed);
        }
        catch
        {
            // ignored
        }

        this.FadeOutFromOne(300);
        GameBase.DebugBar.FadeIn(500);
        // Mods are reset after a user's replay but not after one whose user id is "auto".
        if (IsReplay && Score.UserID != "auto")
        {
            GameBase.Mods = Common.Enums.Mods.None;
        }

        // Returning false lets the exit go ahead.
        return false;
    }

    public partial class MusicScheduler : Drawable
    {
        /// <summary>
        /// Makes the protected scheduler public so that outside code can queue work on this clock.
        /// </summary>
        public new Scheduler Scheduler => base.Scheduler;

        public MusicScheduler(ManualClock clock)
        {
            // The drawable's time comes from the manual clock through this framed clock.
            Clock = new FramedClock(clock);
            // Keeps the drawable updating, and so its scheduler running, even though it draws
            // nothing.
            AlwaysPresent = true;
        }
    }
}
