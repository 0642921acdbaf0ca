/*
 * Edits one colour transformation of a designable drawable as keyframes on the audio timeline. The
 * keyframes for this transformation go to a keyframe processor, whose callback writes the
 * interpolated colour into _renderedValue. Each Update finds a keyframe within 0.5 of the current
 * audio time, computes the processor state and compares the picker with the previous frame's
 * value. A difference counts as a user edit and is written to a keyframe, created if needed;
 * otherwise the picker is overwritten with the rendered colour, so it follows playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Shared;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Bindings;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector.States;

public partial class ColourStateRow : Container, IRowState
{
    /// <summary>
    /// Raised after a keyframe is added to or removed from the element's list, before this row
    /// refreshes its own filtered copy.
    /// </summary>
    public event Action? OnKeyframeInvalidate;
    /// <summary>
    /// Raised after an edit changes the value of the selected keyframe.
    /// </summary>
    public event Action? OnChangeTriggered;

    protected DesignKeyframeProcessor<DeltaColourPicker> KeyFrameProcessor { get; }
    /// <summary>
    /// Filled only by the processor callback, then copied into the picker when the user has not
    /// edited it this frame.
    /// </summary>
    private readonly Bindable<Colour4> _renderedValue = new(Colour4.White);
    /// <summary>
    /// Picker value at the end of the last Update; a mismatch in the next Update means the user
    /// changed the picker.
    /// </summary>
    private Colour4 _lastValue;

    /// <summary>
    /// Keyframes of this transformation only, ordered by AudioTime, rebuilt by InvalidateKeyframes.
    /// </summary>
    private List<DesignKeyframe> _keyframes = [];

    public ColourStateRow(DesignableTransformationType transformationType, DesignableDrawable target)
    {
        TransformationType = transformationType;
        Target = target;

        // The processor must exist before InvalidateKeyframes runs below, because that method
        // hands it the filtered keyframes.
        KeyFrameProcessor = new DesignKeyframeProcessor<DeltaColourPicker>
        {
            {
                TransformationType, (_, value) => { _renderedValue.Value = (Colour4)value; }
            }
        };

        InvalidateKeyframes();
    }


    public DesignableTransformationType TransformationType { get; }
    public DesignableDrawable Target { get; }

    /// <summary>
    /// Recomputed every Update, so it is null whenever no keyframe lies within 0.5 of the audio
    /// time.
    /// </summary>
    private DesignKeyframe? SelectedKeyframe { get; set; }
    
    private Box HasKeyFrameIndicator { get; set; } = null!;
    private DeltaColourPicker ValuePicker { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load()
    {
        Masking = true;
        CornerRadius = 10;
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground2
        });
        RelativeSizeAxes = Axes.X;
        Anchor = Origin = Anchor.TopRight;
        Width = 0.9f;
        AutoSizeAxes = Axes.Y;
        var indicatorCont = new FlexContainer
        {
            Height = 40,
            Width = 10,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            X = 15,
            Masking = true,
            Child = HasKeyFrameIndicator = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
            }
        };

        indicatorCont.OnHoverEvent += _ =>
        {
            indicatorCont.ResizeWidthTo(15, 100);
        };
        indicatorCont.OnHoverLostEvent += _ =>
        {
            indicatorCont.ResizeWidthTo(10, 100);
        };
        indicatorCont.OnClickEvent += _ =>
        {
            ToggleKeyframe();
        };
        // Half the smaller side as corner radius rounds the indicator into a pill, and its height
        // follows the row height minus 20.
        indicatorCont.OnUpdate += _ =>
        {
            indicatorCont.CornerRadius = Math.Min(indicatorCont.DrawSize.X, indicatorCont.DrawSize.Y) / 2;
            indicatorCont.Height = DrawHeight - 20;
        };

        AddInternal(indicatorCont);

        AddInternal(new SpriteText
        {
            Text = TransformationType.ToString(),
            X = 30,
            Y = 10,
            Font = new FontUsage("Varela", 25)
        });

        AddInternal(ValuePicker = new DeltaColourPicker
        {
            Y = 40,
            Width = 240,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Margin = new MarginPadding
            {
                Bottom = 10
            }
        });

        // Gives the picker the same value Update compares against, so it does not start out
        // differing from _lastValue.
        ValuePicker.Current.Value = _lastValue;
    }

    /// <summary>
    /// A keyframe under the playhead is removed; otherwise one is added at the current audio time.
    /// </summary>
    private void ToggleKeyframe()
    {
        if (SelectedKeyframe != null)
        {
            Target.Element.Keyframes.Remove(SelectedKeyframe);
            SelectedKeyframe = null;
            OnKeyframeInvalidate?.Invoke();
            InvalidateKeyframes();
            return;
        }

        CreateKeyframe();
        OnKeyframeInvalidate?.Invoke();
        InvalidateKeyframes();
    }

    /// <summary>
    /// The new keyframe takes the previous frame's colour; HandleValueChanged overwrites it right
    /// after with the edited colour.
    /// </summary>
    private DesignKeyframe CreateKeyframe()
    {
        var keyFrame = new DesignKeyframe
        {
            AudioTime = AudioManager.AudioTime,
            Transformation = TransformationType,
            Value = _lastValue
        };
        Target.Element.Keyframes.Add(keyFrame);
        // Re-sorts the element's whole list so keyframes of every transformation stay in AudioTime
        // order.
        Target.Element.Keyframes.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));
        Target.InvalidateContent();
        return keyFrame;
    }

    protected override void Update()
    {
        // Tolerance check: audio time 1000.3 and a keyframe at 1000 differ by 0.3, below 0.5, so
        // that keyframe is selected.
        SelectedKeyframe = _keyframes.FirstOrDefault(s => Math.Abs(AudioManager.AudioTime - s.AudioTime) < 0.5);

        HasKeyFrameIndicator.Colour = SelectedKeyframe != null ? GameColors.Secondary : GameColors.Background;
        KeyFrameProcessor.ComputeStateFor(ValuePicker, AudioManager.AudioTime);

        if (ValuePicker.Current.Value != _lastValue)
        {
            HandleValueChanged(ValuePicker.Current.Value);
        }
        else
        {
            // No edit this frame, so the picker shows the interpolated colour at the playhead.
            ValuePicker.Current.Value = _renderedValue.Value;
        }

        // Stored after either branch, so the next frame only detects fresh edits.
        _lastValue = ValuePicker.Current.Value;
    }

    private void HandleValueChanged(Colour4 valuePickerColour)
    {
        if (SelectedKeyframe == null)
        {
            // Editing with no keyframe under the playhead creates one there, so every edit lands
            // in a keyframe.
            SelectedKeyframe = CreateKeyframe();
            OnKeyframeInvalidate?.Invoke();
            InvalidateKeyframes();
        }

        SelectedKeyframe!.Value = valuePickerColour;
        OnChangeTriggered?.Invoke();
    }

    public void InvalidateKeyframes()
    {
        // Reads the target element's shared list and keeps only entries whose Transformation
        // matches this row.
        _keyframes = Target.Element.Keyframes.Where(k => k.Transformation == TransformationType).OrderBy(k => k.AudioTime).ToList();
        KeyFrameProcessor.SetKeyFrames(_keyframes);
    }
}
