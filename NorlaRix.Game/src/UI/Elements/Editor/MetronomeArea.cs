/*
 * Lets the user measure a song's tempo by tapping. Clicking the panel takes focus, and focus is
 * kept only while the editor is editing a BPMChange. Each mouse press while focused goes to
 * HandleKeyPress, which records the audio time and turns the sorted taps into a BPM and an offset.
 * These are written straight into that BPMChange, and the editor is then refreshed. The tap list
 * is shared state: Update drops focus once the audio is more than 2000 ms from the last tap, and
 * losing focus clears the list and restores the editor's timing sounds.
 */
using NorlaRix.Common;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRix.Game.UI.Elements.Editor
{
    public class MetronomeArea : Container
    {
        TextFlowContainer textToShow;
        Screens.Editor? editor;
        ddEditorMetronome parent;
        BPMChange? CurrentChange;
        public override bool AcceptsFocus => true;
        float EstimatedBpm = 0;
        /// <summary>
        /// Audio times of the taps, kept sorted; emptied whenever focus is lost.
        /// </summary>
        List<double> timeInputs = new List<double>();
        bool enabled = false;

        public MetronomeArea(Screens.Editor editor, ddEditorMetronome parent)
        {
            this.editor = editor;
            this.parent = parent;
            Width = 300;
            Height = 250;
            AddInternal(new Box { RelativeSizeAxes = osu.Framework.Graphics.Axes.Both, Colour = GameColors.Background, Depth = 1 });
            Masking = true;
            CornerRadius = 10;
            AddInternal(textToShow = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 27))
            {
                Colour = GameColors.PrimarySubtle,
                RelativeSizeAxes = osu.Framework.Graphics.Axes.Both,
                Padding = new osu.Framework.Graphics.MarginPadding(20),
                Text = "Click here to start\ntracking the BPM\n\nPrepare yourself to tap\nany key to the beat\nof the song",
                TextAnchor = osu.Framework.Graphics.Anchor.BottomCentre
            });
            BorderColour = GameColors.PrimarySubtle;
        }

        protected override bool OnHover(HoverEvent e)
        {
            textToShow.FadeColour(osu.Framework.Graphics.Colour4.White, 200);
            return base.OnHover(e);
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            textToShow.FadeColour(GameColors.PrimarySubtle,200);
            base.OnHoverLost(e);
        }

        protected override void Update()
        {
            // The gap is absolute, so seeking back more than 2000 ms before the last tap also ends
            // the session. The list is cleared only in OnFocusLost, after the scheduled focus
            // change runs.
            if (timeInputs.Count > 0 && Math.Abs(AudioManager.AudioTime - timeInputs.Last()) > 2000)
            {
                Schedule(() => GetContainingInputManager().ChangeFocus(null));
                GameBase.Instance.Context.Overlays.ShowAlert("Please review the offset to adjust and match the first beat of the song", 5000, NotificationType.Info);

            }
            base.Update();
        }

        protected override bool OnClick(ClickEvent e)
        {
            Schedule(() => GetContainingInputManager().ChangeFocus(this));
            return true;
        }

        /// <summary>
        /// Presses made before focus is gained are swallowed without recording a tap, so the first
        /// click only starts a session.
        /// </summary>
        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if (!HasFocus)
                return true;

            HandleKeyPress();
            return true;
        }



        protected override void OnFocus(FocusEvent e)
        {
            // Without a selected BPMChange there is nothing to write the result to, so focus is
            // dropped again and tapping never starts.
            if (editor!.CurrentlyEditing == null || editor.CurrentlyEditing is not BPMChange)
            {
                GameBase.Instance.Context.Overlays.ShowAlert("Please select/create a BPM point to begin BPM Tapping", 5000, NotificationType.Info);
                Schedule(() => GetContainingInputManager().ChangeFocus(null));
                return;
            }

            editor!.DoTimingSounds = false;
            CurrentChange = editor.CurrentlyEditing as BPMChange;
            parent.ShowBpm = false;
            textToShow.Text = "tap any keys of your keyboard\nto track the song's BPM";
            this.TransformTo(nameof(BorderThickness), 5.0f, 200, osu.Framework.Graphics.Easing.Out);
            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            CurrentChange = null;
            timeInputs.Clear();
            EstimatedBpm = 0;
            editor!.DoTimingSounds = true;
            this.TransformTo(nameof(BorderThickness), 0.0f, 200, osu.Framework.Graphics.Easing.Out);
            textToShow.Text = "Click here to start\ntracking the BPM\n\nPrepare yourself to tap\nany key to the beat\nof the song";
            base.OnFocusLost(e);
        }

        public void HandleKeyPress()
        {
            timeInputs.Add(AudioManager.AudioTime);
            // Sorting keeps the interval math valid when taps are recorded after seeking back in
            // the audio.
            timeInputs.Sort();
            if (!AudioManager.IsRunning) AudioManager.Pause(false);
            List<double> diffs = new List<double>();
            if (timeInputs.Count <= 1)
            {
                parent.ShowBpm = false;
                EstimatedBpm = 0;
            }
            else if ( timeInputs.Count <= 15)
            {
                for (int i = 0; i < timeInputs.Count - 1; i++)
                {
                    diffs.Add(timeInputs[i + 1] - timeInputs[i]);
                }
                double meanDiff = diffs.Average();
                diffs.RemoveAll(s => Math.Abs(s - meanDiff) > 100);
                // The countdown appears from the eleventh tap: 11 taps shows 5 left, and 15 taps
                // shows 1 left.
                GameBase.Instance.Context.Overlays.ShowAlert("Continue Tapping !" + (timeInputs.Count < 11? "" : " " + ((15 - timeInputs.Count) + 1) + " left"), 5000, NotificationType.Info);
                if (diffs.Count > 0)
                {
                    EstimatedBpm = (int)Math.Round(60000 / diffs.Average());
                    CurrentChange!.BPM = EstimatedBpm;
                }
            }
            else
            {
                parent.ShowBpm = true;
                for (int i = 0; i < timeInputs.Count - 1; i++)
                {
                    diffs.Add(timeInputs[i + 1] - timeInputs[i]);
                }
                // From 18 taps onward there are more than 16 intervals, and the first five are
                // discarded before the mean is taken.
                if (diffs.Count > 16)
                {
                    diffs.RemoveRange(0, 5);
                }
                double meanDiff = diffs.Average();
                diffs.RemoveAll(s => Math.Abs(s - meanDiff) > 100);
                if (diffs.Count > 0)
                {
                    // Precision is the spread between the longest and shortest kept interval, in
                    // milliseconds.
                    GameBase.Instance.Context.Overlays.ShowAlert($"Precision : {Math.Round(diffs.Max() - diffs.Min(), 2)}ms", 5000, NotificationType.Info);
                    EstimatedBpm = (int)Math.Round(60000 / diffs.Average());
                    CurrentChange!.BPM = EstimatedBpm;
                }
            }

            // The editor is refreshed and the point reopened for editing only once a BPM has been
            // found.
            if (EstimatedBpm > 0)
            {
                editor!.ReloadEvents();
                editor.ReloadTimeLineIndicators(editor.Precision);
                editor.RemovePointEdit();
                editor.EditEvent(CurrentChange!);
            }
            List<double> offsets = new List<double>();
            if (EstimatedBpm > 0)
            {
                // Beat length is truncated to whole milliseconds, for example 60000 / 120 = 500.
                // The offset is the rounded mean of each tap's position within its beat.
                int InBetweenBeat = (int)(60000 / EstimatedBpm);
                for (int i = 0; i < timeInputs.Count; i++)
                {
                    double time = timeInputs[i];
                    // Each value is the distance of a tap past the previous beat boundary
                    // counted from time zero. Example: a tap at 1230 with a 500 ms beat gives 1230
                    // - 1000 = 230.
                    double differenceFromFirstStrike = time - InBetweenBeat * Math.Floor(time / InBetweenBeat);
                    offsets.Add(differenceFromFirstStrike);
                }
                double averageOffset = offsets.Average();
                if (averageOffset < 0)
                {
                    averageOffset += InBetweenBeat;
                }
                CurrentChange!.Offset = (int)Math.Round(averageOffset);
            }
        }
    }
}
