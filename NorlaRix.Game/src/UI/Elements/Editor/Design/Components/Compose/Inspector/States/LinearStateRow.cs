/*
 * An inspector row for editing one float transformation of a designable element over audio time.
 * It offers three controls: a text box, a drag handle and a clickable keyframe indicator. Values
 * produced by the keyframe processor reach RefreshState, which mirrors them into the text box
 * unless the user is typing there. Edits from typing or dragging go through ChangeValue, which
 * parses and clamps the value and writes it to the selected keyframe, creating one at the current
 * audio time if needed. Any add or remove must be followed by InvalidateKeyframes, because Update
 * selects keyframes from that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Managers;
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector.States;

public partial class LinearStateRow : Container, IRowState
{
    /// <summary>
    /// ChangeValue applies these bounds to the parsed value before storing it on a keyframe. With
    /// the defaults, no practical clamping happens.
    /// </summary>
    public float ClampMin { get; init; } = float.MinValue;
    public float ClampMax { get; init; } = float.MaxValue;
    /// <summary>
    /// Multiplies the pixel drag delta. For example, with a scale of 0.01 a 50 px horizontal drag
    /// adds 0.5.
    /// </summary>
    public float DragScale { get; init; } = 1f;

    /// <summary>
    /// Holds the last shown value. It is the base for drag increments and the initial value of
    /// keyframes created here.
    /// </summary>
    private float _lastValue;
    /// <summary>
    /// Raised after this row adds or removes a keyframe on the target element.
    /// </summary>
    public event Action? OnKeyframeInvalidate;
    /// <summary>
    /// Raised only after a parsed value has been written to a keyframe.
    /// </summary>
    public event Action? OnChangeTriggered;

    public LinearStateRow(DesignableTransformationType transformationType, DesignableDrawable target)
    {
        TransformationType = transformationType;
        Target = target;

        // The processor maps this row's transformation type to a callback. The callback converts
        // the produced value with Convert.ToSingle and forwards it to RefreshState.
        KeyFrameProcessor = new DesignKeyframeProcessor<NorlaRixTextBox>
        {
            {
                TransformationType, (_, value) =>
                {
                    var floatValue = Convert.ToSingle(value);
                    RefreshState(floatValue);
                }
            }
        };

        // Initializing keyframes
        InvalidateKeyframes();
    }
    
    /// <summary>
    /// Changes under 0.001 are ignored, so repeated calls with the same value do not rewrite the
    /// text. _lastValue updates even while the box has focus, but the text does not.
    /// </summary>
    private void RefreshState(float value)
    {
        if (Math.Abs(value - _lastValue) < 0.001f)
            return;

        _lastValue = value;

        // Deselect textbox, if playback is running
        if (AudioManager.IsRunning && ValueBox.HasFocus)
            GetContainingFocusManager()?.ChangeFocus(null);

        if (!ValueBox.HasFocus)
        {
            // Two decimals are shown, e.g. 1.2345 is displayed as "1.23".
            ValueBox.Text = value.ToString("0.00");
        }
    }

    protected DesignKeyframeProcessor<NorlaRixTextBox> KeyFrameProcessor { get; }
    private List<DesignKeyframe> _keyframes = new List<DesignKeyframe>();

    public DesignableTransformationType TransformationType { get; }
    public DesignableDrawable Target { get; }

    /// <summary>
    /// Update reassigns this every frame. It is null when no keyframe lies within 0.5 of the audio
    /// time.
    /// </summary>
    private DesignKeyframe? SelectedKeyframe { get; set; }

    // UI Elements
    private Box HasKeyFrameIndicator { get; set; } = null!;
    private FlexContainer Draggable { get; set; } = null!;
    private NorlaRixTextBox ValueBox { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load()
    {
        Masking = true;
        CornerRadius = 10;

        // Background
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground2
        });

        RelativeSizeAxes = Axes.X;
        Anchor = Origin = Anchor.TopRight;
        Width = 0.9f;
        Height = 50;

        // Indicator layer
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
                Colour = GameColors.Background
            }
        };

        // Dynamic resizing
        indicatorCont.OnHoverEvent += _ => indicatorCont.ResizeWidthTo(15, 100, Easing.None);
        indicatorCont.OnHoverLostEvent += _ => indicatorCont.ResizeWidthTo(10, 100, Easing.None);

        // Add clicking on indicator to toggle keyframe
        indicatorCont.OnClickEvent += _ => ToggleKeyframe();
        // A radius of half the smaller side keeps the indicator pill-shaped while its width
        // animates between 10 and 15.
        indicatorCont.OnUpdate += _ => indicatorCont.CornerRadius = Math.Min(indicatorCont.DrawSize.X, indicatorCont.DrawSize.Y) / 2;

        AddInternal(indicatorCont);

        // State name
        AddInternal(new SpriteText
        {
            Text = TransformationType.ToString(),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 30,
            Font = new FontUsage("Varela", 25)
        });

        // Text area
        AddInternal(ValueBox = new NorlaRixTextBox
        {
            Text = "0.00",
            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -10,
            Height = 40,
            Width = 0.33f
        });

        // Live update changes
        ValueBox.OnTextChanged += ChangeValue;

        // Vertical types pick the vertical arrow icon and read the Y component of the drag delta.
        var isVertical = TransformationType is DesignableTransformationType.Height or DesignableTransformationType.Y or DesignableTransformationType.ScaleY;
        
        // Draggable handle
        Draggable = new FlexContainer
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Height = 30,
            Width = 30,
            Child = new SpriteIcon
            {
                Icon = isVertical ? FontAwesome.Solid.ArrowsAltV : FontAwesome.Solid.ArrowsAltH,
                Size = new Vector2(20),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            }
        };

        // Position it outside the value box
        // Dim the handle if the playback is running
        Draggable.OnUpdate += _ =>
        {
            Draggable.Colour = AudioManager.IsRunning
                ? GameColors.Background
                : Draggable.IsHovered
                    ? Colour4.White
                    : GameColors.Secondary;

            Draggable.Origin = Anchor.Centre;
            // Recomputed every frame because the value box has relative width. For example, a 150
            // px wide box puts the handle centre at -190.
            Draggable.X = -40 - ValueBox.DrawWidth;
        };

        Draggable.OnDragStartEvent += e =>
        {
            // Commits the current text first, which creates a keyframe at the current time if none
            // is selected. The drag therefore edits a keyframe.
            ChangeValue();
            
            Draggable.ScaleTo(1.2f, 300, Easing.Out);
            Draggable.FadeTo(0.7f, 300, Easing.Out);
        };

        // Don't allow dragging if the playback is running
        Draggable.OnDragEvent += e =>
        {
            if (AudioManager.IsRunning)
                return;

            // Delta value
            var val = (isVertical ? e.Delta.Y : e.Delta.X) * DragScale;
            // Height and ScaleY are inverted so that dragging up increases them. For example, a Y
            // delta of -10 gives +10 for Height, but -10 for Y.
            val *= TransformationType is DesignableTransformationType.Height or DesignableTransformationType.ScaleY ? -1 : 1;
            
            // The drag builds on _lastValue rather than the text box contents.
            var newValue = _lastValue + val;
            
            RefreshState(newValue);
            // ChangeValue re-reads the text that RefreshState just wrote, so the stored value is
            // parsed and clamped. The 0.00 formatting rounds it to two decimals.
            ChangeValue();
        };

        Draggable.OnDragEndEvent += _ =>
        {
            Draggable.ScaleTo(1f, 500, Easing.OutBounce);
            Draggable.FadeTo(1f, 500, Easing.OutBounce);
        };

        AddInternal(Draggable);
    }

    private void ChangeValue()
    {
        // Unparseable text only marks the border red; no keyframe is touched.
        if (!float.TryParse(ValueBox.Text, out var value))
        {
            ValueBox.BorderColour = Colour4.Red;
            return;
        }

        ValueBox.BorderColour = GameColors.Secondary;
        
        value = Math.Clamp(value, ClampMin, ClampMax);

        if (SelectedKeyframe is null)
        {
            // If no keyframe selected, create one.
            SelectedKeyframe = CreateKeyframe();
            // The cached list is rebuilt here so that Update can still find the new keyframe on
            // later frames.
            OnKeyframeInvalidate?.Invoke();
            InvalidateKeyframes();
        }

        SelectedKeyframe.Value = value;
        OnChangeTriggered?.Invoke();
    }
    
    private void ToggleKeyframe()
    {
        if (SelectedKeyframe is not null)
        {
            // If there is a keyframe, delete it
            Target.Element.Keyframes.Remove(SelectedKeyframe);
            // The next Update recomputes the selection from the refreshed list anyway.
            SelectedKeyframe = null;
            OnKeyframeInvalidate?.Invoke();
            InvalidateKeyframes();
        }
        else
        {
            // Else, create a new one
            CreateKeyframe();
            OnKeyframeInvalidate?.Invoke();
            InvalidateKeyframes();
        }
    }

    /// <summary>
    /// Stores the keyframe on the element, re-sorts all of the element's keyframes by time and
    /// invalidates the target. It does not refresh _keyframes; callers must call
    /// InvalidateKeyframes.
    /// </summary>
    private DesignKeyframe CreateKeyframe()
    {
        var keyframe = new DesignKeyframe
        {
            AudioTime = AudioManager.AudioTime,
            Transformation = TransformationType,
            Value = _lastValue
        };

        Target.Element.Keyframes.Add(keyframe);
        Target.Element.Keyframes.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));

        Target.InvalidateContent();

        return keyframe;
    }

    protected override void Update()
    {
        // Changing Keyframe Indicator Color
        SelectedKeyframe = _keyframes.FirstOrDefault(s => Math.Abs(AudioManager.AudioTime - s.AudioTime) < 0.5);

        HasKeyFrameIndicator.Colour = (SelectedKeyframe is null)
            ? GameColors.Background
            : GameColors.Secondary;

        // Update live keyframes
        KeyFrameProcessor.ComputeStateFor(ValueBox, AudioManager.AudioTime);
    }

    public void InvalidateKeyframes()
    {
        // Keeps only this row's transformation type, ordered by time. The list is handed to the
        // processor and also used by Update for selection.
        _keyframes = Target.Element.Keyframes.Where(k => k.Transformation == TransformationType)
                                            .OrderBy(k => k.AudioTime)
                                            .ToList();

        KeyFrameProcessor.SetKeyFrames(_keyframes);
    }
}
