/*
 * Runs one gameplay frame for the player screen and applies note judgements. Update syncs the
 * element clock and the video to the audio track, then reads the keyboard, gamepad or replay into
 * HandlingKeys. It turns newly pressed keys into note handling, advances held notes, records
 * replay frames, starts and ends breaks, and schedules the ranking screen. HandleNoteResult
 * applies a judgement: it hits, misses or finishes the note, flashes the combo indicators, and
 * moves finished notes out of the lane lists into ExpiredElements. A press is detected by
 * comparing HandlingKeys with a copy of it taken earlier in the same frame.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Gameplay;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Animations;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Graphics.Video;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Screens;
using osu.Framework.Timing;
using osuTK;
using osuTK.Input;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

#endregion

namespace NorlaRix.Game.UI.Screens;

public partial class Player
{
    /// <summary>
    /// Applies one judgement to a note. It also updates the shared lane lists and long-note slot
    /// fields that Update reads.
    /// </summary>
    public void HandleNoteResult(INote note, Judgement status, bool finishLongNote = false)
    {
        // A non-Miss finish only completes a LongNote; any other note type gets no Hit or Miss
        // call here. A Miss with finishLongNote set falls to the else branch and calls
        // note.Miss().
        if (finishLongNote && status != Judgement.Miss)
        {
            if (note is LongNote longNote)
            {
                longNote.Finish();
            }
        }
        else
        {
            if (status != Judgement.Miss) note.Hit();
            else note.Miss();
        }

        // The indicators are reset to white first, so the flash below starts from the judgement
        // colour and fades back to white.
        ComboInd.Colour = Colour4.White;
        ComboIndOV.Colour = Colour4.White;
        FirstNoteHitted = true;

        var operatedColour = status.GetAssociatedColour();
        
        ComboInd.FlashColour(operatedColour, 600d, Easing.Out);
        ComboIndOV.FlashColour(operatedColour, 600d, Easing.Out);

        // A Miss also runs MissEffects, alongside the combo flash above.
        if (status == Judgement.Miss)
        {
            MissEffects();
        }

        // Short notes leave their lane at once. Long notes leave only when finished, so a hit on a
        // long note's head keeps it in the lane list.
        if (note is ShortNote || finishLongNote)
        {
            if (note.NotePosition == NotePosition.Upper)
                UpperElements.Remove(note);
            else
                LowerElements.Remove(note);

            ExpiredElements.Add(note);
        }

        // Clears whichever of the four slot fields holds this note. It returns after the first
        // match, so only one slot is cleared.
        if (finishLongNote)
        {
            if (NoteTopLeft == note)
            {
                NoteTopLeft = null;
                return;
            }

            if (NoteTopRight == note)
            {
                NoteTopRight = null;
                return;
            }

            if (NoteBottomLeft == note)
            {
                NoteBottomLeft = null;
                return;
            }

            if (NoteBottomRight == note)
            {
                NoteBottomRight = null;
            }
        }
    }

    protected override void Update()
    {
        // Polls SDL so joystick button state is current before it is read below.
        SDL2.SDL.SDL_JoystickUpdate();
        
        // These per-frame flags are cleared before the IsExiting check, so they never carry over
        // into the next frame.
        if (_leftFrameOperated) _leftFrameOperated = false;
        if (_rightFrameOperated) _rightFrameOperated = false;
        
        if (IsExiting) return;

        if (MusicClock != null && AudioManager.CurrentTrack != null)
        {
            MusicClock.CurrentTime = AudioManager.CurrentTrack.CurrentTime;
            AudioTime.Value = AudioManager.CurrentTrack.CurrentTime;

            // While StartAt is still ahead of UtcTime, the element clock runs negative as a
            // lead-in. For example, 3000 ms before StartAt it reads -3000 and counts up toward 0.
            // After that it follows the track minus AudioOffset.
            if (StartAt != 0)
            {
                if (StartAt > GameBase.UtcTime) ElementsClock.CurrentTime = GameBase.UtcTime - StartAt;
                else ElementsClock.CurrentTime =
                    AudioManager.CurrentTrack.CurrentTime - AudioOffset;
            }
            else ElementsClock.CurrentTime = AudioManager.CurrentTrack.CurrentTime - AudioOffset;
        }

        if (Background.Video != null)
        {
            // Keeps background video playback locked to the track position.
            Background.Video.PlaybackPosition = AudioManager.CurrentTrack.CurrentTime;
        }

        // Progress bar out of 600 px, for example 30000 / 120000 × 600 = 150. SongEnd of 0 gives a
        // width of 0 instead of dividing.
        TimeBar.Width = SongEnd == 0 ? 0 : (float)(AudioManager.AudioTime / SongEnd) * 600f;

        // Clamping makes the timer show 00:00 during negative lead-in time and stop at SongEnd.
        // For example, 95000 ms displays as 01:35.
        var time = TimeSpan.FromMilliseconds(Math.Clamp(AudioManager.CurrentTrack.CurrentTime, 0, SongEnd));
        Timer.Text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);

        if (!LevelStarted) return;

        // Passed has hysteresis: it drops to false only below ClearTolerance and rises to true
        // only above ClearTreshold. Between the two it keeps its previous value.
        var hp = (float)Health / HEALTH_POOL;

        Passed = Passed switch
        {
            true when hp < ClearTolerance => false,
            not true when hp > ClearTreshold => true,
            _ => Passed
        };

        // Snapshot of last frame's key states. Press edges at the loop below are detected against
        // it.
        var oldDictionary = HandlingKeys.ToDictionary(entry => entry.Key, entry => entry.Value);
        


        // Unbound gamepad inputs are skipped. Keyboard inputs bound to Key.Unknown are also
        // skipped, so their entries keep their previous value.
        foreach (var input in InputConfigManager.UpperKeysGamepad)
        {
            if (InputConfigManager.GetBindable<JoystickButton>(input) is not { } bindable) continue;
            
            HandlingKeys[input] = Input.CurrentState.Joystick.Buttons.IsPressed(bindable.Value);
        }

        foreach (var input in InputConfigManager.LowerKeysGamepad)
        {
            if (InputConfigManager.GetBindable<JoystickButton>(input) is not { } bindable) continue;
            
            HandlingKeys[input] = Input.CurrentState.Joystick.Buttons.IsPressed(bindable.Value);
        }

        foreach (var input in InputConfigManager.UpperKeysKeyboard)
        {
            var key = InputConfigManager.GetKey(input);
            
            if(key != Key.Unknown)
                HandlingKeys[input] = Input.CurrentState.Keyboard.Keys.IsPressed(key);
        }

        foreach (var input in InputConfigManager.LowerKeysKeyboard)
        {
            var key = InputConfigManager.GetKey(input);
            
            if(key != Key.Unknown)
                HandlingKeys[input] = Input.CurrentState.Keyboard.Keys.IsPressed(key);
        }

        // Autoplay and replays replace the whole dictionary with the replay's keys at the element
        // clock time, discarding the live input read above.
        if (Auto)
        {
            Score.Replay.GetKeys(ElementsClock.CurrentTime, out var allKeys);

            HandlingKeys = InputConfigManager.FromIntDictToInputDict(allKeys);
        }
        else if (IsReplay)
        {
            BackedScore.Replay.GetKeys(ElementsClock.CurrentTime, out var allKeys);

            HandlingKeys = InputConfigManager.FromIntDictToInputDict(allKeys);
        }


        // Set from HandleNote's result. Each new press in a lane overwrites its lane's flag, so
        // only the last press in that lane decides it.
        var isOperatedUpper = false;
        var isOperatedLower = false;

        foreach (var operated in HandlingKeys)
        {

            // Only keys that went from released to pressed this frame are handled.
            if (!operated.Value || oldDictionary[operated.Key]) continue;
            
            if (InputConfigManager.AllKeysUpper.Contains(operated.Key))
            {
                // The press goes to the first upper element whose Handling is None. It is null if
                // there is none.
                var element = UpperElements.FirstOrDefault(s => s.Handling == InputSettings.None);

                isOperatedUpper = HandleNote(element, operated.Key);
            }

            else if (InputConfigManager.AllKeysLower.Contains(operated.Key))
            {
                var element = LowerElements.FirstOrDefault(s => s.Handling == InputSettings.None);

                isOperatedLower = HandleNote(element, operated.Key);
            }
        }

        // Held keys in the lane, minus one if a press was consumed this frame. For example, two
        // upper keys held, with one of them just consumed, gives 2 - 1 = 1.
        var upperAmount =
            InputConfigManager.AllKeysUpper.Count(s => HandlingKeys[s]) - (isOperatedUpper ? 1 : 0);
        var lowerAmount =
            InputConfigManager.AllKeysLower.Count(s => HandlingKeys[s]) - (isOperatedLower ? 1 : 0);

        // The queues are iterated over copies, so HandleUpdatingNote can change them mid-loop.
        foreach (var note in UpperQueue.ToList())
        {
            HandleUpdatingNote(note, UpperQueue, upperAmount);
        }

        foreach (var note in LowerQueue.ToList())
        {
            HandleUpdatingNote(note, LowerQueue, lowerAmount);
        }

        // Also passes the lane element at index equal to the queue's count, as long as the lane
        // has more elements than the queue holds.
        if (LowerQueue.Count < LowerElements.Count)
            if (LowerElements.Count > 0)
                HandleUpdatingNote(LowerElements[LowerQueue.Count], LowerQueue, lowerAmount);

        if (UpperQueue.Count < UpperElements.Count)
            if (UpperElements.Count > 0)
                HandleUpdatingNote(UpperElements[UpperQueue.Count], UpperQueue, upperAmount);

        // During live play only, a replay frame is recorded at most once per 1000/60 ≈ 16.67 ms of
        // audio time.
        if (!IsReplay && !Testing && !Auto && AudioManager.AudioTime - ReplayLastMs >= 1000d / 60 && !Auto &&
            CanHandle)
        {
            ReplayLastMs = AudioManager.AudioTime;

            Score.Replay.AddFrame(AudioManager.AudioTime,
                InputConfigManager.FromInputDictToIntDict(HandlingKeys));
        }

        // FirstNoteHitted is reset while both lanes' next notes are more than 2 s away. An empty
        // lane prevents the reset.
        if(!IsBreak && LevelStarted && LowerElements.FirstOrDefault() is { } lowerElement && lowerElement.Offset - AudioManager.CurrentTrack.CurrentTime > 2e3 && 
           UpperElements.FirstOrDefault() is { } upperElement && upperElement.Offset - AudioManager.CurrentTrack.CurrentTime > 2e3)
            FirstNoteHitted = false;

        // A break starts when both lanes' next notes are over 5 s away. It ends once either lane's
        // next note is under 2 s away. The gap between 2 s and 5 s stops the state from toggling.
        if (!IsBreak && LevelStarted && 
            LowerElements.FirstOrDefault() is { } lowerElement2 && lowerElement2.Offset - AudioManager.CurrentTrack.CurrentTime > 5e3 && UpperElements.FirstOrDefault() is { } upperElement2 && upperElement2.Offset - AudioManager.CurrentTrack.CurrentTime > 5e3)
            StartBreak();
        
        else
            if (IsBreak && LevelStarted && (LowerElements.FirstOrDefault() is { } lowerElement3 && lowerElement3.Offset - AudioManager.CurrentTrack.CurrentTime < 2e3 || UpperElements.FirstOrDefault() is { } upperElement3 && upperElement3.Offset - AudioManager.CurrentTrack.CurrentTime < 2e3))
                EndBreak();

        // Once every note is consumed, ranking is scheduled after 2 s. IsBreak is set so the break
        // checks above stay quiet and this block schedules it only once.
        if (UpperElements.Count == 0 && LowerElements.Count == 0 && !IsReplay && !IsBreak)
        {
            // GoToRanking runs after a delay of 2000 ms.
            Scheduler.AddDelayed(GoToRanking, 2000);

            IsBreak = true;
        }

        // Life bar out of 600 px, for example half of HEALTH_POOL gives 300.
        LifeBar.Width = (float)Health / HEALTH_POOL * 600f;

        // Each lane indicator flashes every frame its key is held. FinishTransforms restarts the
        // flash from full colour each time. Upper and lower slots 3 to 5 react to keyboard keys
        // only.
        if (HandlingKeys[InputSettings.KeyboardUpper1] ||
            HandlingKeys[InputSettings.GamepadUpper1])
        {
            Upper1Indicator.FinishTransforms();
            Upper1Indicator.FlashColour(GameColors.Tertiary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardUpper2] ||
            HandlingKeys[InputSettings.GamepadUpper2])
        {
            Upper2Indicator.FinishTransforms();
            Upper2Indicator.FlashColour(GameColors.Tertiary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardUpper3])
        {
            Upper3Indicator.FinishTransforms();
            Upper3Indicator.FlashColour(GameColors.Tertiary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardUpper4])
        {
            Upper4Indicator.FinishTransforms();
            Upper4Indicator.FlashColour(GameColors.Tertiary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardUpper5])
        {
            Upper5Indicator.FinishTransforms();
            Upper5Indicator.FlashColour(GameColors.Tertiary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardLower1] ||
            HandlingKeys[InputSettings.GamepadLower1])
        {
            Lower1Indicator.FinishTransforms();
            Lower1Indicator.FlashColour(GameColors.Primary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardLower2] ||
            HandlingKeys[InputSettings.GamepadLower2])
        {
            Lower2Indicator.FinishTransforms();
            Lower2Indicator.FlashColour(GameColors.Primary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardLower3])
        {
            Lower3Indicator.FinishTransforms();
            Lower3Indicator.FlashColour(GameColors.Primary, 300d, Easing.Out);
        }


        if (HandlingKeys[InputSettings.KeyboardLower4])
        {
            Lower4Indicator.FinishTransforms();
            Lower4Indicator.FlashColour(GameColors.Primary, 300d, Easing.Out);
        }

        if (HandlingKeys[InputSettings.KeyboardLower5])
        {
            Lower5Indicator.FinishTransforms();
            Lower5Indicator.FlashColour(GameColors.Primary, 300d, Easing.Out);
        }


        // The whole-lane indicator flashes white while any key of that lane is held.
        if (InputConfigManager.AllKeysUpper.Any(s => HandlingKeys[s]))
        {
            UpperInd.FinishTransforms();
            UpperInd.FlashColour(Colour4.White, 300d, Easing.Out);
        }

        if (InputConfigManager.AllKeysLower.Any(s => HandlingKeys[s]))
        {
            LowerInd.FinishTransforms();
            LowerInd.FlashColour(Colour4.White, 300d, Easing.Out);
        }

        // In this mode the scenery transformations drive the screen state from the audio time. The
        // early return skips the bar styling below.
        if (_designOnScenery)
        {
            TransformationsActions.ComputeStateFor(this, AudioManager.AudioTime);
            
            return;
        }
        
        // During fever, one eased value blends the bars as it goes from 0 to 1. Colour moves from
        // a lightened tint to the base colour, border thickness from 7 to 3, and glow from 0.2 to
        // 0. For example, an eased value of 0.5 gives thickness 5 and glow 0.1.
        if(AudioManager.IsFever)
        {
            UpperBar.BorderColour =
                MathUtils.Lerp(GameColors.Tertiary.Lighten(0.5f),
                GameColors.Tertiary,
                MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()));
            LowerBar.BorderColour = MathUtils.Lerp(GameColors.Primary.Lighten(0.5f), GameColors.Primary,
                MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()));
            
            UpperBar.BorderThickness = MathUtils.Lerp(7, 3, MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()));
            LowerBar.BorderThickness = MathUtils.Lerp(7, 3, MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()));

            UpperBar.FadeEdgeEffectTo((1 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement())) * 0.2f, 0d, Easing.None);
            LowerBar.FadeEdgeEffectTo((1 - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement())) * 0.2f, 0d, Easing.None);
        }
        else
        {
            // Outside fever the bars hold their base colours at thickness 3, with the edge glow
            // faded out instantly.
            UpperBar.BorderColour = GameColors.Tertiary;
            LowerBar.BorderColour = GameColors.Primary;
            
            UpperBar.BorderThickness = 3;
            LowerBar.BorderThickness = 3;

            UpperBar.FadeEdgeEffectTo(0, 0d, Easing.None);
            LowerBar.FadeEdgeEffectTo(0, 0d, Easing.None);
        }
    }
}
