/*
 * Part of the Player screen. It judges notes each frame, shows hit feedback, switches the HUD in
 * and out of breaks, and runs the pause, fail, restart and ranking flow. HandleUpdatingNote passes
 * timing to ComputeNoteScoring and, for long-note ticks, updates Ruleset.Opportunities, ListAcc,
 * Score and Health itself. Break, pause and fail methods share the IsBreak, CanHandle, CanPause,
 * IsGamePaused and IsFailed flags, which gate later input and transitions. Fail and Pause both
 * slow the track by ramping a temporary frequency adjustment from 1 to 0, then stop or pause audio
 * and remove that adjustment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Gameplay;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osu.Framework.Screens;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using JetBrains.Annotations;
using NorlaRix.Common.Scores;
using NorlaRix.SDK;
using NorlaRix.Game.Managers;

namespace NorlaRix.Game.UI.Screens
{
    public partial class Player : Screen
    {
        /// <summary>
        /// Returns at once on a null note. For a long note, end is the time left until its tail,
        /// toBegin is the time since its head, and nextIndex is the offset of the next tick from
        /// the head; with SubdivisionLength 100 and PassedTicks 2, nextIndex is 300.
        /// </summary>
        private void HandleUpdatingNote(INote note, List<INote> noteQueue, int pressedKeys)
        {
            if (note == null)
            {
                return;
            }

            if (note is LongNote longNote)
            {
                double end = longNote.Offset + longNote.Length - AudioManager.AudioTime;
                double toBegin = AudioManager.AudioTime - longNote.Offset;
                double nextIndex = SubdivisionLength * (longNote.PassedTicks + 1);

                // Fires once audio time is more than NonMissTotalHitWindow past the head while the
                // key is not held; with offset 1000 and window 150 that is after 1150.
                if (!longNote.IsKeyDown && longNote.Offset - AudioManager.AudioTime <
                   -Ruleset.NonMissTotalHitWindow)
                {
                    ComputeNoteScoring(longNote, end, true, true);
                }
                else if (longNote.IsKeyDown && longNote.Offset + longNote.Length -
                           AudioManager.AudioTime < -Ruleset.NonMissTotalHitWindow)
                {
                    // The held case uses the tail instead, so a held note is scored here once the
                    // tail is more than the window behind.
                    ComputeNoteScoring(longNote, end, true, true);
                }

                // With more queued notes than keys pressed, the queued note whose tail is within
                // the window is chosen, or else the earliest one. This note is scored with the
                // final flag false only when it is the chosen note.
                if (longNote.IsKeyDown && noteQueue.Count > pressedKeys)
                {
                    var noteToCheck = noteQueue.FirstOrDefault(s =>
                       Math.Abs(s.Offset + s.Length - AudioManager.AudioTime) <
                       Ruleset.NonMissTotalHitWindow) ?? noteQueue.MinBy(s => s.Offset);

                    if (noteToCheck == note)
                    {
                        ComputeNoteScoring(longNote, end, true, false);
                    }
                }

                // Adds at most one tick per call, only while held, only after the next tick time
                // has passed, and never beyond TotalTicks. Each tick is scored as a perfect
                // zero-difference hit.
                if (longNote.IsKeyDown && toBegin > nextIndex && longNote.PassedTicks < longNote.TotalTicks)
                {
                    longNote.PassedTicks += 1;
                    ShowOpportunities(0, true);
                    Ruleset.Opportunities.Add(Ruleset.GetScoreValue(0, out var sub));
                    ListAcc.Add(Ruleset.GetAccValue(0) * 100);
                    _longScoreAnim = true;

                    // Accuracy is the mean of every opportunity value recorded so far, not only
                    // the ticks.
                    Score.OpportunityAccuracy = Ruleset.Opportunities.Average();
                    ScorePts = Ruleset.GetCurrentScore();
                    SliderTickSound?.Play();
                    // Health is capped at HEALTH_POOL.
                    Health = Math.Min(HEALTH_POOL, Health + HealthPop);
                }
            }
            else if (((ShortNote)note).Offset - AudioManager.AudioTime <
                        -Ruleset.TotalHitWindow)
            {
                // Short notes use TotalHitWindow rather than NonMissTotalHitWindow and are passed
                // to scoring once audio time is beyond that window past their offset.
                ComputeNoteScoring(note, 0, false, true);
            }
        }

        /// <summary>
        /// Draws the feedback only when the player registry's extra-information option is on; with
        /// it off, nothing is added to the screen or the graph.
        /// </summary>
        private void ShowOpportunities(double difference, bool longNoteTick = false, bool forceMiss = false)
        {
            if (!Registry.PlayerRegistry.AdditionnalPlayerInformations)
            {
                return;
            }

            Double absDifference = Math.Abs(difference);
            // noteDiff is the miss distance as a fraction of the window: a difference of -30 with
            // a window of 150 gives 0.2, which GetJudgement turns into a judgement.
            double noteDiff = Math.Abs(difference) / Ruleset.TotalHitWindow;
            string timingText;
            // The cast to float keeps the max-combo ratio from being an integer division. The
            // bonus is that ratio, spread over all opportunities, times 20% of MaxScore.
            double ScoreComboBonus = ((float)Ruleset.Score.MaxCombo / Ruleset.MaxCombo) * 1f /
                                     Ruleset.TotalOpportunities * (Ruleset.MaxScore * 0.2);
            // With MaxScore 1,000,000, 1000 opportunities, a score value of 1 and half the max
            // combo reached, this gives 1000 + 100 = 1100 points.
            double finalvalue = Math.Round(Ruleset.GetScoreValue(absDifference, out var sub) /
                                Ruleset.TotalOpportunities * Ruleset.MaxScore + ScoreComboBonus);
            if (!longNoteTick)
            {
                timingText =
                   $"{difference:0.000}ms : +{finalvalue}pts ({Ruleset.GetScoreValue(absDifference, out _)})";
            }
            else
            {
                timingText = $"LN Tick : +{finalvalue}pts";
            }
            // forceMiss overrides the timing-based judgement.
            var judgement = (forceMiss) ? Judgement.Miss : Ruleset.GetJudgement(noteDiff);

            var color = judgement.GetAssociatedColour(longNoteTick);

            var timingSprite = new SpriteText
            {
                Text = timingText,
                Colour = color,
                Shadow = true,
                Font = new FontUsage("Varela", 20),
                Y = 0f,
                X = 250,
                Origin = Anchor.CentreLeft,
                Anchor = Anchor.CentreLeft,
            };
            AddInternal(timingSprite);
            // Normal hits drift upward and ticks downward; the fade runs longer than the move, so
            // the text stops before it vanishes.
            timingSprite.MoveToY(longNoteTick ? 150 : -150, 1000, Easing.Out);
            timingSprite.FadeOut(1500, Easing.Out);
            timingSprite.Expire(false);

            // A miss shows the health drop in red and moves down; anything else shows the health
            // gain in green and moves up.
            var healthText = new SpriteText
            {
                Text = judgement == Judgement.Miss ? $"-{HealthDrop}" : $"+{HealthPop}HP",
                Colour = judgement == Judgement.Miss ? Colour4.Red : Colour4.Green,
                Shadow = true,
                Font = new FontUsage("Varela", 20),
                Y = 0f,
                X = -250,
                Origin = Anchor.CentreLeft,
                Anchor = Anchor.CentreLeft,
            };
            AddInternal(healthText);
            healthText.MoveToY(judgement == Judgement.Miss ? 150 : -150, 1000, Easing.Out);
            healthText.FadeOut(1500, Easing.Out);
            healthText.Expire(false);

            // X maps the difference onto the graph: 0 sits at the centre, plus or minus the full
            // window reaches half the graph width either side.
            var box = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Width = 2,
                Origin = Anchor.TopCentre,
                Anchor = Anchor.TopCentre,
                Colour = judgement.GetAssociatedColour(true),
                X = ((float)(difference / Ruleset.TotalHitWindow)) * AdditionnalInfoGraph.Width / 2,
                Depth = -2
            };
            AdditionnalInfoGraph.Add(box);
            // Each marker removes itself after its 1200 ms fade, so the graph does not fill up.
            box.FadeOutFromOne(1200).Then().Expire();
        }

        /// <summary>
        /// Does nothing in cinematic mode. Otherwise it fades the whole HUD over 500 ms and resets
        /// FirstNoteHitted.
        /// </summary>
        protected virtual void StartBreak()
        {
            if (IsCinematic)
                return;

            IsBreak = true;
            FirstNoteHitted = false;
            LowerStruct.FadeOut(500);
            UpperBar.FadeOut(500);
            HideLines(500);
            ComboInd.FadeOut(500);
            ComboIndOV.FadeOut(500);
            UpperInd.FadeOut(500);
            LowerInd.FadeOut(500);
            Timer.FadeOut(500);
            Length.FadeOut(500);
            TimeBarContainer.FadeOut(500);
            if (PlatformProvider.Platform == Enums.Platform.Mobile)
                PlayerTouchArea.Hide();

            // With a video or design, the background is brought to full opacity and unblurred, and
            // only the discreet break animation runs. Otherwise the countdown animation ends 2000
            // ms before the earliest next upper or lower element, and int.MaxValue stands in for
            // an empty list.
            if (Background.VideoBinded || BeatmapDesign != null)
            {
                if (GameConfigManager.Get<bool>(MainSettings.Shaders) && !Level.DesignPresent)
                    Background.BlurTo(Vector2.Zero, 500);
                Background.FadeTo(1, 500);
                BackgroundDesignEngine?.FadeTo(1, 500);
                SongBreakAnimations.ShowDiscrete();
            }
            else
                SongBreakAnimations.Show(MusicClock.CurrentTime, Math.Min(LowerElements.FirstOrDefault()?.Offset ?? int.MaxValue, UpperElements.FirstOrDefault()?.Offset ?? int.MaxValue) - 2000);

            // IsTaskBarEnabled holds what EndBreak or EndBreakInstant recorded from Modules.Shown,
            // so the task bar comes back only if it was visible before.
            if (IsTaskBarEnabled)
                Modules.Show();
        }

        /// <summary>
        /// The same restore as EndBreak, but with zero-length transitions.
        /// </summary>
        protected void EndBreakInstant()
        {
            if (IsCinematic)
                return;

            IsBreak = false;
            LowerStruct.FadeIn();
            UpperBar.FadeIn();
            ShowLines(0);
            ComboInd.FadeIn();
            ComboIndOV.FadeIn();
            UpperInd.FadeIn();
            LowerInd.FadeIn();
            Timer.FadeIn();
            Length.FadeIn();
            TimeBarContainer.FadeIn();
            if (PlatformProvider.Platform == Enums.Platform.Mobile)
                PlayerTouchArea.Show();
            // 0.2 opacity and a blur of 20 are the in-play background state that StartBreak
            // undoes.
            Background.FadeTo(0.2f, 0, Easing.Out);
            BackgroundDesignEngine?.FadeTo(0.2f, 0, Easing.Out);
            if (GameConfigManager.Get<bool>(MainSettings.Shaders) && !Level.DesignPresent)
                Background.BlurTo(Vector2.One * 20);
            // Records the task bar's visibility before hiding it so the next StartBreak can
            // restore it.
            IsTaskBarEnabled = Modules.Shown;
            Modules.InstantHide();
            SongBreakAnimations.Hide();
        }

        protected void EndBreak()
        {
            if (IsCinematic)
                return;
            IsBreak = false;
            LowerStruct.FadeIn(500);
            UpperBar.FadeIn(500);
            // Lines come back over 700 ms while the rest of the HUD takes 500 ms.
            ShowLines(700);
            ComboInd.FadeIn(500);
            ComboIndOV.FadeIn(500);
            UpperInd.FadeIn(500);
            LowerInd.FadeIn(500);
            Timer.FadeIn(500);
            Length.FadeIn(500);
            TimeBarContainer.FadeIn(500);
            if (PlatformProvider.Platform == Enums.Platform.Mobile)
                PlayerTouchArea.Show();
            Background.FadeTo(0.2f, 500, Easing.Out);
            BackgroundDesignEngine?.FadeTo(0.2f, 500, Easing.Out);
            if (GameConfigManager.Get<bool>(MainSettings.Shaders) && !Level.DesignPresent)
                Background.BlurTo(Vector2.One * 20, 500);
            IsTaskBarEnabled = Modules.Shown;
            Modules.Hide();
            SongBreakAnimations.Hide();
        }

        protected virtual void GoToRanking()
        {
            // Clearing CanHandle below makes any later call return here, except in cinematic mode.
            if (!CanHandle && !IsCinematic)
                return;

            CanHandle = false;
            Background.FadeTo(0.7f, 300);
            BackgroundDesignEngine?.FadeTo(0.7f, 300);
            // In testing mode the screen exits without building a result.
            if (Testing)
            {
                this.Exit();
                return;
            }

            if (Passed)
            {
                Score.Completed = ScoreStatus.Ok;
            }
            else
            {
                Score.Completed = ScoreStatus.Failed;
            }

            var isOwnPlay = !Auto && !IsReplay;
            // BackedScore falls back to the live Score when unset and becomes the ruleset's score.
            // The ranking takes combo, hit map and user from BackedScore, but accuracy from Score
            // and points from ScorePts.
            Ruleset.Score = BackedScore ??= Score;
            var r = new Ranking()
            {
                Self = !Auto && !IsReplay,
                ScoreAttach = BackedScore,
                Accuracy = Score.Accuracy,
                MaxCombo = BackedScore.MaxCombo,
                Score = (int)ScorePts,
                Ruleset = Ruleset,
                HitMap = BackedScore.HitMap,
                FC = !HasMiss,
                Username = BackedScore.Username,
                UserID = BackedScore.UserID,
                CanReplay = isOwnPlay,
                PlayTime = DateTime.Now,
                CanSubmit = isOwnPlay,
            };
            // When Ranking later exits, OnResuming exits this screen too.
            this.Push(r);
        }

        public override void OnSuspending(ScreenTransitionEvent next)
        {
            Background.UnBindVideo();
            // ReplayRate is cleared after removal so a second suspend does not remove it again.
            if (ReplayRate is not null)
            {
                AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, ReplayRate);
                ReplayRate = null;
            }
            GameBase.Parralax = true;
            if (GameConfigManager.Get<bool>(MainSettings.Shaders))
                Background.BlurTo(Vector2.One * 20, 500);
            AudioManager.CurrentTrack?.RemoveAdjustment(AdjustableProperty.Frequency, MapSpeed);

            this.FadeOut(300);
        }

        /// <summary>
        /// Key handling differs by mode: testing allows skipping and toggling autoplay, replays
        /// allow play/pause and seeking, and normal play only allows skipping. Every key still goes
        /// on to the base handler.
        /// </summary>
        protected override bool OnKeyDown(KeyDownEvent e)
        {
            if (Testing)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        Skip();
                        break;
                    case Key.Tab:
                        Auto = !Auto;
                        if (Auto)
                            Overlays.ShowAlert(PlayerStrings.TestAutoPlaying, 5000, NotificationType.Info);
                        else
                            Overlays.ShowAlert(PlayerStrings.TestUserPlaying, 5000, NotificationType.Info);
                        break;
                }
            }
            else if (IsReplay)
            {
                switch (e.Key)
                {
                    case Key.Space:

                        if (AudioManager.IsRunning)
                            AudioManager.Pause();
                        else
                            AudioManager.Resume();
                        break;
                    //Seeking
                    case Key.Right:
                        // Seeking moves 16 ms per key press and works only while audio is paused.
                        if (!AudioManager.IsRunning)
                        {
                            ReplaySeek(AudioManager.AudioTime + 16);
                        }
                        break;
                    case Key.Left:
                        if (!AudioManager.IsRunning)
                        {
                            ReplaySeek(AudioManager.AudioTime - 16);
                        }
                        break;
                }
            }
            else
            {
                if (e.Key == Key.Space)
                {
                    Skip();
                }
            }
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Needs at least one hit object. Skips only when more than 7000 ms remain before the first
        /// one, landing 3000 ms before it: with the first object at 20000 and time 5000, it seeks
        /// to 17000.
        /// </summary>
        protected virtual void Skip()
        {
            if (AudioManager.AudioTime < Level.HitObjects.First().StartTime - 7000)
            {
                AudioManager.CurrentTrack.Seek(Level.HitObjects.First().StartTime - 3000);
            }
        }

        /// <summary>
        /// Escape is read from keyboard state on every event. Pause clears CanPause for 1000 ms, so
        /// holding Escape does not instantly resume.
        /// </summary>
        protected override bool Handle(UIEvent e)
        {
            if (e.CurrentState.Keyboard.Keys.IsPressed(Key.Escape))
            {
                // IsExiting keeps a cinematic from calling Exit twice.
                if (IsCinematic && !IsExiting)
                {
                    this.Exit();
                    return true;
                }

                if (CanPause)
                {
                    if (!IsGamePaused)
                        Pause();
                    else
                        Resume();
                }
            }
            else
            {
                // Ctrl+R restarts only when pausing is allowed; Restart has its own one-shot
                // guard.
                if (e.CurrentState.Keyboard.ControlPressed && e.CurrentState.Keyboard.Keys.IsPressed(Key.R) && CanPause)
                    Restart();
            }
            return base.Handle(e);
        }

        /// <summary>
        /// Returning to this screen, for example from Ranking, always leaves it.
        /// </summary>
        public override void OnResuming(ScreenTransitionEvent last)
        {
            this.Exit();
        }

        /// <summary>
        /// Runs once, guarded by IsFailed. It disables pause and input before starting the
        /// slowdown.
        /// </summary>
        protected void Fail()
        {
            if (IsFailed)
                return;

            MissEffects();

            if (PlatformProvider.Platform == Enums.Platform.Mobile)
                PlayerTouchArea.Hide();
            // The elapsed track time is formatted with the "g" pattern in the game's culture for
            // the fail text.
            TimeSpan span = TimeSpan.FromMilliseconds(AudioManager.CurrentTrack.CurrentTime);

            FailScreenText.Text =
               PlayerStrings.FailScreenText(span.ToString("g", GameBase.EffectiveCulture), MaxCombo, Accuracy.Text);

            CanPause = false;
            CanHandle = false;
            IsFailed = true;
            var deflate = new BindableDouble(1);
            // The frequency multiplier falls from 1 to 0 over 2500 ms, slowing the track to a
            // halt. On completion audio is stopped and the adjustment is reset and removed, so it
            // does not affect later playback.
            this.TransformBindableTo(deflate, 0, 2500, Easing.In).OnComplete(_ =>
            {
                AudioManager.Stop(false);
                deflate.Set(1);
                AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, deflate);
            });
            AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, deflate);
            // The fail screen appears after the same 2500 ms, when the slowdown ends.
            Scheduler.AddDelayed(() =>
            {
                PauseBG.FadeTo(0.8f, 500, Easing.InOutCirc);
                FailSound.Play();
                FailScreen.FadeInFromZero(500, Easing.InOutCirc);
            }, 2500);
            SubmitFailedScore();
            PluginManager.SdkInvoke(sdk => sdk.OnPlayFailed);
        }

        /// <summary>
        /// Skipped for zero-point scores, when offline, and in testing, replay or auto play.
        /// </summary>
        protected virtual void SubmitFailedScore()
        {
            if (Score.Scorepts == 0 || !OnlineClient.ClientLiveConnected || Testing || IsReplay || Auto)
                return;

            Score.Completed = ScoreStatus.Failed;
            ScoreManager.Submit(Score, 0);
        }

        /// <summary>
        /// Same conditions as SubmitFailedScore, but marks the score as quitted.
        /// </summary>
        protected virtual void SubmitQuittedScore()
        {
            if (Score.Scorepts == 0 || !OnlineClient.ClientLiveConnected || Testing || IsReplay || Auto)
                return;

            Score.Completed = ScoreStatus.Quitted;
            ScoreManager.Submit(Score, 0);
        }

        protected void Restart()
        {
            // _canRestart makes restart one-shot for this screen.
            if (!_canRestart)
                return;

            _canRestart = false;

            SubmitQuittedScore();
            CanPause = false;
            // LevelRestarting is set before Exit, so it is already in place when the screen
            // leaves.
            SongSelection.LevelRestarting = true;
            this.Exit();
        }

        /// <summary>
        /// The flags are set before the auto/replay check, so in those modes pausing simply exits.
        /// </summary>
        public void Pause()
        {
            CanHandle = false;
            IsGamePaused = true;
            CanPause = false;
            if (Auto || IsReplay)
            {
                this.Exit();
                return;
            }
            if (PlatformProvider.Platform == Enums.Platform.Mobile)
                PlayerTouchArea.Hide();
            var deflate = new BindableDouble(1);
            // The same frequency ramp as Fail, but over 100 ms and ending in a pause rather than a
            // stop.
            this.TransformBindableTo(deflate, 0, 100, Easing.In).OnComplete(_ =>
            {
                AudioManager.Pause();
                deflate.Set(1);
                AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, deflate);
            });
            AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, deflate);

            PauseBG.FadeTo(0.8f, 100, Easing.InOutCirc);
            PauseScreen.FadeInFromZero(100, Easing.InOutCirc);
            // Pausing, including resume by Escape, is re-enabled only after 1000 ms.
            Scheduler.AddDelayed(() =>
            {
                CanPause = true;
            }, 1000);
            PluginManager.SdkInvoke(sdk => sdk.OnPlayPaused);
        }
    }
}
