/*
 * Starts a play session once loading is done and scores each note hit. FinishLoading can build two
 * timing graphs, fades out the loading overlay and sets StartAt. It waits for any bound video,
 * then schedules a cinematic start, a fast start or a full title intro, each timed from
 * firstElementTp. HandleNote checks an input against the audio clock and passes it to
 * ComputeNoteScoring, which updates accuracy, health, combo, opportunities, judgement counts and
 * the hit map. ReplaySeek uses a ScoreEmulator to rebuild the note lists and live state when
 * seeking in replay, cinematic or auto play.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Gameplay;
using NorlaRix.Game.Utils;
using NorlaRix.Resources;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Screens;
using osuTK;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Bindings;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osu.Framework.Threading;
using osu.Framework.Utils;
using SixLabors.ImageSharp;
using Container = osu.Framework.Graphics.Containers.Container;
using NorlaRix.Game.Managers.Scores;
using osuTK.Graphics;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Screens
{
    public partial class Player : Screen
    {
        /// <summary>
        /// firstElementTp is used as a millisecond delay throughout. The method awaits Task.Delay,
        /// so changes to drawables already on screen are wrapped in Schedule, and the graphs built
        /// here are only added inside Schedule.
        /// </summary>
        protected virtual async void FinishLoading(int firstElementTp)
        {
            // Play stays in break state until a later scheduled step sets IsBreak back to false.
            IsBreak = true;
            _loadingText.Text = GlobalStrings.Ready;
            if (Registry.PlayerRegistry.AdditionnalPlayerInformations)
            {
                // Each graph samples i from 0 to 150 inclusive, so it has 151 points. Each point
                // is 2 px wide, so a graph is 300 by 150 px.
                var graphSize = 150f;
                AdditionnalInfoGraph = new Container()
                {
                    Child = new Box() { RelativeSizeAxes = Axes.Both, Depth = 1f, Colour = GameColors.Background },
                    X = -50,
                    Y = 50,
                    Size = new Vector2(graphSize * 2, graphSize),
                    Anchor = Anchor.TopRight,
                    Origin = Anchor.TopRight,
                    Depth = -2
                };
                var configGraph = new Container()
                {
                    Child = new Box() { RelativeSizeAxes = Axes.Both, Depth = 1f, Colour = GameColors.Background },
                    X = 50,
                    Y = 50,
                    Size = new Vector2(graphSize * 2, graphSize),
                    Anchor = Anchor.TopLeft,
                    Origin = Anchor.TopLeft,
                    Depth = -2
                };
                // Plots each judgement's hit window against sensitivity, which runs from 0 to 10
                // in steps of i / 150 * 10. A window of 216.66 reaches the full 150 px height. For
                // example, i = 75 samples sensitivity 5.
                for (var i = 0; i <= graphSize; i++)
                {
                    var fr = ScoreManager.GetNewRuleset(i / graphSize * 10, 1f);
                    foreach (var d in fr.JudgementMatrix)
                    {
                        configGraph.Add(new Box()
                        {
                            X = i * 2,
                            Y = -(float)(d.Value * fr.TotalHitWindow) / 216.66f * graphSize,
                            Height = 2,
                            Width = 2,
                            Anchor = Anchor.BottomLeft,
                            Colour = d.Key.GetAssociatedColour()
                        });
                    }
                }
                // The marker's X is Sensitivity * 30, which is the same x = i * 2 as the curve,
                // since i = 15 * Sensitivity. Sensitivity 5 therefore lands at x = 150, the
                // middle.
                configGraph.Add(new Box()
                {
                    X = Level.Sensitivity * 2f / 10f * graphSize,
                    Height = graphSize,
                    Width = 2,
                    Anchor = Anchor.TopLeft,
                    Origin = Anchor.TopCentre
                });
                Schedule(() =>
                {
                    AddInternal(configGraph);
                });
                // The second graph plots the current Ruleset's score value across its hit window.
                // The centre line marks a hit with no timing offset.
                AdditionnalInfoGraph.Add(new Box() { Anchor = Anchor.Centre, Origin = Anchor.Centre, Height = graphSize, Width = 2, Colour = GameColors.Secondary });
                // last starts at 0, so the first non-zero sample also draws a connecting bar up
                // from the bottom.
                var last = 0f;
                var lastCol = Colour4.Black;
                for (var i = 0; i <= graphSize; i++)
                {
                    var x = i * 2;
                    // dx is the distance from the centre as a fraction of half the width. i = 0
                    // gives 1, i = 75 gives 0 and i = 150 gives 1, so the offset td sweeps from
                    // the full window down to 0 and back.
                    var dx = Math.Abs((-(graphSize / 2f) + i) / (graphSize / 2f));
                    var td = dx * (float)Ruleset.TotalHitWindow;
                    // The score value is used as a relative Y through 1 - y, so a value of 1 sits
                    // at the top edge.
                    var y = (float)Ruleset.GetScoreValue(td, out _);
                    var col = Ruleset.GetJudgement(Math.Abs(dx)).GetAssociatedColour();
                    AdditionnalInfoGraph.Add(new Box()
                    {
                        Colour = col,
                        Width = 2,
                        Height = 2,
                        RelativePositionAxes = Axes.Y,
                        Origin = Anchor.TopCentre,
                        X = x,
                        Y = 1f - y
                    });
                    // When the value steps between samples, a bar joins the two levels so the
                    // curve stays unbroken. The bar starts at the higher point and is 2 + |y -
                    // last| * 150 px tall, with its gradient running from the upper point's colour
                    // to the lower one's.
                    if (y != last)
                    {
                        var positive = last < y;
                        AdditionnalInfoGraph.Add(new Box()
                        {
                            Y = 1f - Math.Max(y, last),
                            X = x - 1,
                            Origin = Anchor.TopCentre,
                            Width = 3,
                            RelativePositionAxes = Axes.Y,
                            Height = 2f + Math.Abs(y - last) * graphSize,
                            Colour = positive
                                ? ColourInfo.GradientVertical(col, lastCol)
                                : ColourInfo.GradientVertical(lastCol, col)
                        });
                    }

                    last = y;
                    lastCol = col;
                }

                Schedule(() =>
                {
                    AddInternal(AdditionnalInfoGraph);
                });
            }
            // The loading overlay grows to 1.2x while fading out over 500 ms, then expires.
            Schedule(() =>
            {
                _loadingContainer.ClearTransforms();
                _loadingContainer.ScaleTo(1.2f, 500, Easing.Out);
                _loadingContainer.FadeOut(500, Easing.Out).Then().Expire();
            });
            // In normal play the current music stops. In testing the track keeps playing, and
            // firstElementTp becomes relative to the current audio time, clamped to the track
            // length. For example, 10000 with audio at 8000 gives 2000.
            if (!Testing)
            {
                Schedule(() =>
                {
                    AudioManager.Stop();
                });
            }
            else
            {
                firstElementTp = Math.Clamp(firstElementTp - (int)AudioManager.AudioTime, 0, (int)AudioManager.CurrentTrack.Length);
                Schedule(AudioManager.CurrentTrack.Start);
            }

            // Lead-in is 4000 ms minus the first element's time, clamped to 0..4000. A first
            // element at 1500 gives StartAt = now + 2500; one at 6000 gives now + 0.
            StartAt = Math.Clamp(4000 - firstElementTp, 0, 4000) + GameBase.UtcTime;
            if (Testing)
            {
                StartAt = firstElementTp;
            }
            Background.BindVideo(Level.VideoPath);
            if (Background.VideoBinded)
            {
                // Polls every 100 ms, so no start animation is scheduled before the bound video
                // has loaded.
                while (!Background.VideoLoaded)
                {
                    await Task.Delay(100);
                }
            }
            

            // Cinematic start has no HUD intro: audio plays at once and pause and restart are
            // enabled. IsTaskBarEnabled keeps whether Modules was shown before it is hidden.
            if (IsCinematic)
            {
                Schedule(() =>
                {
                    Background.FadeIn(300);
                    BackgroundDesignEngine?.FadeIn(300);
                    AudioManager.Play();
                    IsBreak = false;
                    CanPause = true;
                    _canRestart = true;
                    IsTaskBarEnabled = Modules.Shown;
                    Modules.Hide();
                });
            }
            else
            {
                Schedule(() =>
                {
                    Timer.FadeIn(300);
                    Length.FadeIn(300);
                });
                Schedule(() =>
                {
                    var isFastAnim = false;
                    // isFastAnim covers a first element under 4000 ms or test play. fastAnim below
                    // drops the testing case, so a test with a later first element plays and takes
                    // input straight away.
                    if (firstElementTp < 4000 || Testing)
                    {
                        isFastAnim = true;
                    }

                    if (isFastAnim)
                    {
                        // In testing the music clock is not reset, so play continues from the
                        // current track position.
                        if (!Testing) MusicClock.CurrentTime = 0;
                        var fastAnim = firstElementTp < 4000;
                        if (!fastAnim)
                        {
                            AudioManager.Play();
                            CanHandle = true;
                        }
                        else
                        {
                            // Pausing is blocked during the lead-in. Audio, input and pausing all
                            // resume after 4000 - firstElementTp ms, or 50 ms in testing. For
                            // example, 1500 gives 2500 ms.
                            CanPause = false;
                            Scheduler.AddDelayed(() =>
                            {
                                AudioManager.Play();
                                CanHandle = true;
                                IsGamePaused = false;
                            }, Math.Clamp(Testing ? 50 : 4000 - firstElementTp, 0, 4000));
                            Scheduler.AddDelayed(() =>
                            {
                                CanPause = true;
                            }, Math.Clamp(Testing ? 50 : 4000 - firstElementTp, 0, 5000));
                        }
                    
                        // In fast mode both reveal steps fire at once and their durations equal
                        // firstElementTp, so the playfield finishes appearing as the first element
                        // arrives. Otherwise the structures start 1200 ms before it and the
                        // indicators 800 ms before.
                        Schedule(() =>
                        {
                            MScheduler.AddDelayed(() =>
                            {
                                Background.FadeTo(0.2f, 1200, Easing.Out);
                                BackgroundDesignEngine?.FadeTo(0.2f, 1200, Easing.Out);
                                LowerStruct.MoveToY(-100, fastAnim ? firstElementTp : 3200, Easing.Out);
                                UpperStruct.MoveToY(100, fastAnim ? firstElementTp : 3200, Easing.Out);
                                UpperStruct.FadeIn(fastAnim ? firstElementTp : 1200, Easing.Out);
                                LowerStruct.FadeIn(fastAnim ? firstElementTp : 1200, Easing.Out);
                                ShowLines(fastAnim ? firstElementTp : 1200);
                            }, fastAnim ? 0 : firstElementTp - 1200);
                            MScheduler.AddDelayed(() =>
                            {
                                UpperInd.FadeIn(fastAnim ? firstElementTp : 3000);
                                LowerInd.FadeIn(fastAnim ? firstElementTp : 3000);
                                ComboInd.FadeIn(fastAnim ? firstElementTp : 0);
                                IsBreak = false;
                                LevelStarted = true;
                            }, fastAnim ? 0 : firstElementTp - 800);
                        });
                    }
                    else
                    {
                        // Full intro, used when the first element is at 4000 ms or later and not
                        // testing. Audio starts now, and firstElementTp drops by 500, so every
                        // later step keyed to it fires 500 ms earlier.
                        firstElementTp -= 500;
                        AudioManager.Play();
                        CanHandle = true;
                        IntroContainer.TransformTo("Height", 200f, 300, Easing.Out);

                        // The title card grows over 300 ms and the caret opens at 200 ms. Title
                        // and artist slide apart at 500 and leave at 2300, the caret closes at
                        // 3000 and the card at 3300.
                        Schedule(() =>
                        {
                            MScheduler.AddDelayed(() =>
                            {
                                Caret.TransformTo("Height", .8f, 300, Easing.Out);
                            }, 200);
                            MScheduler.AddDelayed(() =>
                            {
                                Title.MoveToX(-20, 1000, Easing.Out);
                                Artist.MoveToX(20, 1000, Easing.Out);
                            }, 500);
                            
                            MScheduler.AddDelayed(() =>
                            {
                                Title.MoveToX(Title.Width, 700, Easing.In);
                                Artist.MoveToX(-Artist.Width, 700, Easing.In);
                            }, 2300);
                            MScheduler.AddDelayed(() =>
                            {
                                Caret.TransformTo("Height", 0f, 300, Easing.In);
                            }, 3000);
                            MScheduler.AddDelayed(() =>
                            {
                                IntroContainer.TransformTo("Height", 0f, 300, Easing.In);
                                // With shaders on and no design, the background blur is removed
                                // while the card closes, then set back to 20 as the playfield
                                // appears.
                                if (GameConfigManager.Get<bool>(MainSettings.Shaders) && !Level.DesignPresent)
                                    Background.BlurTo(Vector2.Zero, 300);
                            }, 3300);
                            MScheduler.AddDelayed(() =>
                            {
                                Background.FadeTo(0.2f, 1200, Easing.Out);
                                BackgroundDesignEngine?.FadeTo(0.2f, 1200, Easing.Out);
                                if (GameConfigManager.Get<bool>(MainSettings.Shaders) && !Level.DesignPresent)
                                    Background.BlurTo(Vector2.One * 20, 1200);
                                LowerStruct.MoveToY(-100, 1200, Easing.Out);
                                UpperStruct.MoveToY(100, 1200, Easing.Out);
                                UpperStruct.FadeIn(1200, Easing.Out);
                                LowerStruct.FadeIn(1200, Easing.Out);
                                ShowLines(1200);
                                // Worked example: a first element at 6000 becomes 5500, so this
                                // reveal fires at 4400, the indicators at 4700 and the break ends
                                // at 5500.
                                LevelStarted = true;
                            }, firstElementTp - 1100);
                            MScheduler.AddDelayed(() =>
                            {
                                UpperInd.FadeIn(800);
                                LowerInd.FadeIn(800);
                                ComboInd.FadeIn(300);
                            }, firstElementTp - 800);
                        });
                    }

                    // Ends the break at firstElementTp, using the adjusted value in the full
                    // intro. It enables pause and restart and hides Modules the same way as the
                    // cinematic start.
                    Schedule(() =>
                    {
                        MScheduler.AddDelayed(() =>
                        {
                            IsBreak = false;
                            CanPause = true;
                            _canRestart = true;
                            IsTaskBarEnabled = Modules.Shown;
                            Modules.Hide();
                        }, firstElementTp);
                    });
                });
            }
        }

        /// <summary>
        /// Returns false when input is not accepted, the note is null, a long note is already held,
        /// or the timing misses every window. It returns true only for a scored note that is not a
        /// LongNote.
        /// </summary>
        private bool HandleNote(NorlaRix.Game.UI.Elements.Gameplay.INote note,
            InputSettings handling)
        {
            if (!CanHandle) return false;
            if (note == null) return false;
            // The difference is positive when the hit comes early, with the note still ahead of
            // the audio time, and negative when it comes late.
            var difference = note.Offset - AudioManager.AudioTime;
            if (note is NorlaRix.Game.UI.Elements.Gameplay.LongNote { IsKeyDown: true })
            {
                return false;
            }
            if (!ComputeNoteScoring(note, difference)) return false;
            // Each of the four slots, top or bottom by left or right, records one held long note.
            // Any note already in the slot is scored as a tail against its end time, then
            // replaced, and the new note joins its lane queue.
            if (note is NorlaRix.Game.UI.Elements.Gameplay.LongNote)
            {
                switch (note.NotePosition)
                {
                    case NotePosition.Top:
                        if (note.Direction == NoteDirection.Left)
                        {
                            if (NoteTopLeft != null)
                            {
                                var dif = NoteTopLeft.Offset + NoteTopLeft.Length - AudioManager.AudioTime;
                                ComputeNoteScoring(NoteTopLeft, dif, true);
                            }

                            NoteTopLeft = note;
                        }
                        else
                        {
                            if (NoteTopRight != null)
                            {
                                var dif = NoteTopRight.Offset + NoteTopRight.Length - AudioManager.AudioTime;
                                ComputeNoteScoring(NoteTopRight, dif, true);
                            }

                            NoteTopRight = note;
                        }
                        UpperQueue.Add(note);
                        break;
                    case NotePosition.Bottom:
                        if (note.Direction == NoteDirection.Left)
                        {
                            if (NoteBottomLeft != null)
                            {
                                var dif = NoteBottomLeft.Offset + NoteBottomLeft.Length - AudioManager.AudioTime;
                                ComputeNoteScoring(NoteBottomLeft, dif, true);
                            }

                            NoteBottomLeft = note;
                        }
                        else
                        {
                            if (NoteBottomRight != null)
                            {
                                var dif = NoteBottomRight.Offset + NoteBottomRight.Length - AudioManager.AudioTime;
                                ComputeNoteScoring(NoteBottomRight, dif, true);
                            }

                            NoteBottomRight = note;
                        }
                        LowerQueue.Add(note);
                        break;
                }
            }

            // ComputeNoteScoring reads Handling != None to tell that a long note's tail belongs to
            // a note that was grabbed.
            note.Handling = handling;
            return !(note is NorlaRix.Game.UI.Elements.Gameplay.LongNote);
        }

        /// <summary>
        /// isLnComputed marks a long-note tail; combined with a set Handling it counts as a hold
        /// control, which is scored even outside every window. forceMiss scores a Miss at the
        /// window's edge. The method returns false only when neither applies and no window matches.
        /// </summary>
        public bool ComputeNoteScoring(NorlaRix.Game.UI.Elements.Gameplay.INote note, double difference, bool isLnComputed = false,
            bool forceMiss = false)
        {
            var absDifference = Math.Abs(difference);
            var isHoldControl = isLnComputed && note.Handling != InputSettings.None;

            if (!Ruleset.ComputeJudgement(absDifference, out var judgement) &&
                !isHoldControl && !forceMiss)
                return false;
            if (forceMiss)
            {
                judgement = Judgement.Miss;
                // Using TotalHitWindow as the offset gives a forced miss the accuracy and score
                // value of the window's edge.
                absDifference = Ruleset.TotalHitWindow;
            }
            ListAcc.Add(Ruleset.GetAccValue(absDifference) * 100);
            HandleNoteResult(note, judgement, isLnComputed);
            // A Miss lowers Health by HealthDrop but not below 0. Any other judgement raises it by
            // HealthPop up to HEALTH_POOL.
            Health = judgement == Judgement.Miss ? Math.Max(0, Health - HealthDrop) : Math.Min(HEALTH_POOL, Health + HealthPop);

            // Any judgement the ruleset does not count toward combo resets the combo and clears
            // FullCombo for the score.
            if (Ruleset.IncrementCombo(judgement))
            {
                Combo++;
            }
            else
            {
                Combo = 0;
                Ruleset.Score.FullCombo = false;
            }

            // GetScoreValue gives the opportunity value and returns the band count through value.
            Ruleset.Opportunities.Add(Ruleset.GetScoreValue(absDifference, out var value));

            // A miss has no place in a band, so the ruleset gives it no count; it is counted here.
            Score.Judgements[judgement] += judgement == Judgement.Miss ? new SubJudgement(1) : value;
            ShowOpportunities(difference, false, forceMiss);
            // The hit map stores the offset as a fraction of the window, clamped to -1..1. A
            // difference of 30 with a window of 120 gives 0.25, and a forced miss is pinned to -1.
            var normalizedValue = forceMiss ? -1d : Math.Clamp(difference / Ruleset.TotalHitWindow,-1,1);
            Score.HitMap.Add((AudioManager.AudioTime,normalizedValue));
            if (isHoldControl)
            {

                // At a hold's tail, each tick not yet passed adds an opportunity, an accuracy
                // entry and a health change at the tail's timing, but does not change the combo.
                // For example, 8 total ticks with 5 passed adds 3 of each.
                if (note is NorlaRix.Game.UI.Elements.Gameplay.LongNote l && l.PassedTicks < l.TotalTicks)
                {
                    var i = (l.TotalTicks - l.PassedTicks);
                    for (var j = 0; j < i; j++)
                    {
                        Ruleset.Opportunities.Add(Ruleset.GetScoreValue(absDifference, out _));
                        UpdateAccuracy();
                        ListAcc.Add(Ruleset.GetAccValue(absDifference) * 100);
                        ShowOpportunities(difference, false, forceMiss);
                        Health = judgement == Judgement.Miss ? Math.Max(0, Health - HealthDrop) : Math.Min(HEALTH_POOL, Health + HealthPop);
                    }
                }
            }
            // This flag is true when a long note's head is scored and false at its tail.
            _longScoreAnim = note is NorlaRix.Game.UI.Elements.Gameplay.LongNote && !isHoldControl;

            // A scored hold tail leaves its lane queue. A NotePosition other than Top or Bottom
            // throws.
            if (isHoldControl)
            {
                switch (note.NotePosition)
                {
                    case NotePosition.Top:
                        UpperQueue.Remove(note);
                        break;
                    case NotePosition.Bottom:
                        LowerQueue.Remove(note);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Opportunities already holds the entry added above, so Average never sees an empty
            // list.
            Score.OpportunityAccuracy = Ruleset.Opportunities.Average();
            ScorePts = Ruleset.GetCurrentScore();
            UpdateAccuracy();
            
            return true;
        }

        /// <summary>
        /// Works only in replay, cinematic or auto play. When already cinematic it only seeks the
        /// track.
        /// </summary>
        public bool ReplaySeek(double time)
        {
            if (!IsReplay && !IsCinematic && !Auto) return false;
            if (IsCinematic)
                return AudioManager.CurrentTrack.Seek(time); 
            // IsCinematic stays true during the rebuild, so nested calls only seek. The emulator
            // fills local copies of the element lists up to the given time.
            IsCinematic = true;
            var emulation = new ScoreEmulator(BackedScore, Ruleset);
            var up = UpperElements;
            var l = LowerElements;
            var e = ExpiredElements;
            emulation.EmulateLive(time,ref up, ref l, ref e);
            // The shown score is read from Ruleset after emulation, before the track seek is
            // checked.
            ScoreUI.Value = Ruleset.GetCurrentScore();
            // The rebuilt lists are committed only when the track seek succeeds. On failure the
            // old lists stay and IsCinematic is cleared.
            if (!AudioManager.CurrentTrack.Seek(time))
            {
                IsCinematic = false;
                return false;
            }
            UpperElements = up;
            LowerElements = l;
            ExpiredElements = e;
            // Each hold slot is restored from the first note in its lane and direction that has
            // Handling set, or null when there is none.
            NoteTopLeft = up.FirstOrDefault(s => s.Handling != InputSettings.None && s.Direction == NoteDirection.Left);
            NoteTopRight = up.FirstOrDefault(s => s.Handling != InputSettings.None && s.Direction == NoteDirection.Right);
            NoteBottomLeft = l.FirstOrDefault(s => s.Handling != InputSettings.None && s.Direction == NoteDirection.Left);
            NoteBottomRight = l.FirstOrDefault(s => s.Handling != InputSettings.None && s.Direction == NoteDirection.Right);
            Combo = emulation.LiveCombo;
            Health = emulation.LiveHealth;
            UpdateAccuracy();
            EndBreakInstant();
            // IsCinematic is cleared by a scheduled step rather than at once, so calls made before
            // that step runs only seek the track.
            Schedule(() => { IsCinematic = false; });
            return true;
        }
    }
}
