/*
 * Builds a draggable popup panel that edits one design keyframe in place: its audio time, its
 * easing, and a value control chosen by the keyframe's transformation type. Load lays the panel
 * out top to bottom by passing a running Y offset through the standard controls, a separator and
 * the type-specific controls. It then sizes the panel from the final offset and adds Delete and Ok
 * buttons at the bottom. Accepted edits are written straight into the keyframe and raise
 * OnChangeTrigger. Rejected input shows an error alert and keeps the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Localisation.Strings.Screens;

using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.UI.Elements.Shared;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;

public class DesignElementKeyframeInspector : Container
{
    /// <summary>
    /// Raised by the Delete button with the edited keyframe, before OnChangeTrigger and Close;
    /// AttachOnDelete adds handlers to it without duplicates.
    /// </summary>
    public event Action<DesignKeyframe>? OnKeyframeDeleted;
    /// <summary>
    /// Raised by Close with the keyframe, so it fires whether the panel is closed by Ok, Delete or
    /// the header's close button.
    /// </summary>
    public event Action<DesignKeyframe>? OnMenuClosed;
    /// <summary>
    /// Carries no arguments and fires after each accepted change to the keyframe's time, easing or
    /// value, and after deletion.
    /// </summary>
    public event Action? OnChangeTrigger;

    public DesignKeyframe Keyframe { get; }
    /// <summary>
    /// Matches the three colour transformations, which GenerateCustomControls also routes to the
    /// colour picker.
    /// </summary>
    private bool IsColour => Keyframe?.Transformation is DesignableTransformationType.Colour or DesignableTransformationType.BorderColour or DesignableTransformationType.ShadowColour;
    /// <summary>
    /// Colour and Alpha keyframes are not allowed to overextend, so GenerateStandardControls drops
    /// the elastic easings for them; every other type keeps the full easing list.
    /// </summary>
    private bool CanOverextend => !IsColour && Keyframe?.Transformation is not DesignableTransformationType.Alpha;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    /// <summary>
    /// Every control reads its starting state from this keyframe when it is built and writes edits
    /// back into it.
    /// </summary>
    public DesignElementKeyframeInspector(DesignKeyframe keyframe)
    {
        Keyframe = keyframe;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Starting at 0.8 scale and zero alpha lets the 200 ms fade and scale below play as an
        // opening animation.
        Scale = new Vector2(0.8f);
        Alpha = 0;
        // With a width of 500, the controls at X = 25 and width 450 leave a 25-unit margin on each
        // side.
        Width = 500;
        this.FadeInFromZero(200, Easing.OutQuint);
        this.ScaleTo(1f, 200, Easing.OutQuint);

        GenerateLayout();

        // Starts at 50 to clear the 40-high header. Each generator places its controls at this
        // offset and returns the offset just below them.
        float offsetY = 50;

        offsetY = GenerateStandardControls(offsetY);

        offsetY += 20;

        offsetY = GenerateCustomControls(offsetY);

        // The extra 50 leaves room for the 40-high bottom buttons, which sit 10 units above the
        // bottom edge.
        Height = offsetY + 50;

        // Deletion is reported before the change event, then Close raises OnMenuClosed and starts
        // the exit animation.
        AddUIButton(GlobalStrings.Delete, new Vector2(-10, -10), new Vector2(180, 40), GameColors.Primary, () =>
        {
            OnKeyframeDeleted?.Invoke(Keyframe);
            OnChangeTrigger?.Invoke();
            Close();
        }, Anchor.BottomRight, Anchor.BottomRight);
        // Ok only closes the panel, because each edit has already been written into the keyframe.
        AddUIButton(GlobalStrings.Ok, new Vector2(10, -10), new Vector2(180, 40), GameColors.Tertiary, Close, Anchor.BottomLeft, Anchor.BottomLeft);

    }

    /// <summary>
    /// Generates a UI for a float value that can be negative or positive and has no limit.
    /// </summary>
    /// <param name="offsetY"></param>
    /// <returns></returns>
    private float GenerateFreeFloat(float offsetY)
    {
        // The heading shows the transformation's enum name.
        AddInternal(new SpriteText()
        {
            Text = Keyframe.Transformation.ToString(),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = offsetY,
            Font = new FontUsage("Varela", 30),
            Colour = GameColors.Secondary
        });
        offsetY += 40;

        // Uses the invariant culture so the text round-trips through TryParseFloat; for example,
        // 1.5 shows as "1.5" in any locale. Keyframe.Value must be convertible to float here.
        var textBox = new  NorlaRixTextBox
        {
            Width = 450,
            X = 25,
            Y = offsetY,
            Text = Convert.ToSingle(Keyframe.Value).ToString(System.Globalization.CultureInfo.InvariantCulture),
            BackgroundColour = GameColors.Foreground1
        };

        // On unparsable text, TryParseFloat outputs the current value, so the keyframe keeps its
        // value, but OnChangeTrigger still fires.
        textBox.OnCommit += (a, b) =>
        {
            TryParseFloat(textBox.Text, Convert.ToSingle(Keyframe.Value), out float value);
            Keyframe.Value = value;
            OnChangeTrigger?.Invoke();
        };
        AddInternal(textBox);

        // Moves the offset past the text box row.
        offsetY += 60;

        return offsetY;
    }

    /// <summary>
    /// Generates a UI for a float value that is clamped between min and max.
    /// </summary>
    /// <param name="offsetY"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="doSlider">
    /// If true, a slider will be generated. Only used for float values that are limited.
    /// </param>
    /// <returns></returns>
    private float GenerateClampedFloat(float offsetY, float min, float max, bool doSlider)
    {
        AddInternal(new SpriteText()
        {
            Text = Keyframe.Transformation.ToString(),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = offsetY,
            Font = new FontUsage("Varela", 30),
            Colour = GameColors.Secondary
        });
        offsetY += 40;

        var textBox = new  NorlaRixTextBox
        {
            Width = 450,
            X = 25,
            Y = offsetY,
            Text = Convert.ToSingle(Keyframe.Value).ToString(System.Globalization.CultureInfo.InvariantCulture),
            PlaceholderText = $"{(Math.Abs(min - float.MinValue) < 0.1f ? "∞" : min)} - {(Math.Abs(max - float.MaxValue) < 0.1f ? "∞" : max)}",
            BackgroundColour = GameColors.Foreground1
        };
        textBox.OnCommit += (a, b) =>
        {
            TryParseFloat(textBox.Text, Convert.ToSingle(Keyframe.Value), out float value);
            // Out-of-range input is clamped, not rejected. For example, -5 typed for Width stores
            // 0, and 2 typed for Alpha stores 1.
            Keyframe.Value = Math.Clamp(value, min, max);

            OnChangeTrigger?.Invoke();
        };

        AddInternal(textBox);

        offsetY += 60;

        if (doSlider)
        {
            // The min and max labels share one row above the slider, aligned to the left and right
            // margins.
            AddInternal(new SpriteText() // Min text
            {
                Text = min.ToString(System.Globalization.CultureInfo.InvariantCulture),
                X = 25,
                Y = offsetY,
                Font = new FontUsage("Varela", 20),
                Colour = GameColors.SecondarySubtle
            });

            AddInternal(new SpriteText() // Max text
            {
                Text = max.ToString(System.Globalization.CultureInfo.InvariantCulture),
                X = -25,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Y = offsetY,
                Font = new FontUsage("Varela", 20),
                Colour = GameColors.SecondarySubtle
            });

            // The slider's bindable starts at the current value and has the same bounds, so
            // dragging cannot leave [min, max].
            var slider = new DDSliderBar<float>
            {
                Width = 450,
                Height = 30,
                X = 25,
                Y = offsetY + 30,
                Current = new BindableFloat(Convert.ToSingle(Keyframe.Value))
                {
                    MinValue = min,
                    MaxValue = max
                }
            };

            // Slider moves are rounded to two decimals and written to both the keyframe and the
            // text box; for example, 0.4567 becomes 0.46.
            slider.Current.ValueChanged += a =>
            {
                Keyframe.Value = (float)Math.Round(slider.Current.Value, 2);
                textBox.Text = Math.Round(slider.Current.Value, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
                OnChangeTrigger?.Invoke();
            };

            // This handler was added after the clamping one, so it runs second and moves the
            // slider to the already clamped value. When that value differs, the slider's
            // ValueChanged handler also runs and raises another change.
            textBox.OnCommit += (a, b) =>
            {
                slider.Current.Value = Convert.ToSingle(Keyframe.Value);
                OnChangeTrigger?.Invoke();
            };

            // Covers the 30-unit label row, the 30-high slider and some spacing.
            offsetY += 80;

            AddInternal(slider);
        }

        return offsetY;
    }

    private float GenerateColour(float offsetY)
    {
        AddInternal(new SpriteText()
        {
            Text = Keyframe.Transformation.ToString(),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = offsetY,
            Font = new FontUsage("Varela", 30),
            Colour = GameColors.Secondary
        });
        offsetY += 40;

        // A value that is not a Colour4 is shown as white; the keyframe is only overwritten once
        // the picker's value changes.
        var colorPicker = new DeltaColourPicker()
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = offsetY,
            Current = { Value = Keyframe.Value is Colour4 colour ? colour : Colour4.White }
        };

        colorPicker.Current.ValueChanged += e =>
        {
            Keyframe.Value = e.NewValue;

            OnChangeTrigger?.Invoke();
        };

        AddInternal(colorPicker);

        // Reserves vertical space for the colour picker.
        offsetY += 430;

        return offsetY;
    }

    /// <summary>
    /// Generates the custom controls for a specific design transformation.
    /// </summary>
    /// <param name="offsetY"></param>
    /// <returns></returns>
    private float GenerateCustomControls(float offsetY)
    {
        // draw box to separate standard controls from custom controls
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Width = 0.9f,
            Alpha = 0.3f,
            Y = offsetY,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.Centre,
        });

        offsetY += 10;

        // Each branch returns the offset below its controls. X, Y and Rotation are unbounded.
        // Alpha and the three Scenery types get 0..1 with a slider. The sizes, scales, radii and
        // thickness get a non-negative, unbounded field. Any unlisted transformation throws.
        offsetY = Keyframe.Transformation switch
        {
            DesignableTransformationType.X => GenerateFreeFloat(offsetY),
            DesignableTransformationType.Y => GenerateFreeFloat(offsetY),
            DesignableTransformationType.Height => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.Width => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.Rotation => GenerateFreeFloat(offsetY),
            DesignableTransformationType.Alpha => GenerateClampedFloat(offsetY, 0, 1, true),
            DesignableTransformationType.ScaleX => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.ScaleY => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.Colour => GenerateColour(offsetY),
            DesignableTransformationType.CornerRadius => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.BorderColour => GenerateColour(offsetY),
            DesignableTransformationType.BorderThickness => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            DesignableTransformationType.SceneryBorderColor => GenerateClampedFloat(offsetY, 0, 1, true),
            DesignableTransformationType.SceneryBorderRadius => GenerateClampedFloat(offsetY, 0, 1, true),
            DesignableTransformationType.SceneryGlow => GenerateClampedFloat(offsetY, 0, 1, true),
            DesignableTransformationType.ShadowColour => GenerateColour(offsetY),
            DesignableTransformationType.ShadowRadius => GenerateClampedFloat(offsetY, 0, float.MaxValue, false),
            _ => throw new ArgumentOutOfRangeException()
        };

        return offsetY;
    }

    /// <summary>
    /// generates the standard controls which are the same for every design transformation.
    /// </summary>
    /// <param name="offsetY"></param>
    /// <returns></returns>
    private float GenerateStandardControls(float offsetY)
    {
        // The offset field holds the keyframe's audio time as invariant-culture text.
        var offset = CreatePairTextBox(GlobalStrings.Offset,
            EditorStrings.OffsetDesc,
            Keyframe.AudioTime.ToString(System.Globalization.CultureInfo.InvariantCulture), 25, offsetY);
        offset.Width = 450;
        offset.TextBox.BackgroundColour = GameColors.Foreground1;
        // While the field is not focused, it resyncs with the keyframe so changes made elsewhere
        // appear. Text that cannot be parsed compares as -1 and is replaced; for example, "abc"
        // with an audio time of 1200 differs by 1201 and becomes "1200". The focus check keeps
        // typing from being overwritten.
        offset.OnUpdate += _ =>
        {
            if (offset.TextBox.HasFocus)
                return;

            if (Math.Abs(Keyframe.AudioTime - (float.TryParse(offset.TextBox.Text, out float value) ? value : -1f)) > 0.001f)
                offset.TextBox.Text = Keyframe.AudioTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
        };
        offset.OnCommit += () =>
        {
            // Only whole, non-negative numbers are stored. "1500" is accepted; "1500.5" fails the
            // int parse and "-3" fails the validation, and each failure shows an alert. A rejected
            // value changes nothing and raises no change event.
            if (TryParseInt(offset.Text, (int)Keyframe.AudioTime, out int result) &&
                ValidateNonNegative(result, Keyframe.AudioTime, out double validated))
            {
                Keyframe.AudioTime = validated;
                OnChangeTrigger?.Invoke();
            }
        };
        AddInternal(offset);

        offsetY += 60;

        // Shifts the time by one millisecond and updates the text at once instead of waiting for
        // the per-frame sync.
        AddUIButton(LocalisableString.Interpolate($"-1{GlobalStrings.MilisecondAcronym}"), new Vector2(-110, offsetY), new Vector2(100, 40), Colour4.White,
            () =>
            {
                Keyframe.AudioTime -= 1;
                offset.TextBox.Text = Keyframe.AudioTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
                OnChangeTrigger?.Invoke();
            }, Anchor.TopCentre, Anchor.TopRight);
        AddUIButton(EditorStrings.UseCurrentTime, new Vector2(0, offsetY), new Vector2(200, 40), GameColors.Tertiary,
            () =>
            {
                // Truncates the current playback position to whole milliseconds; for example,
                // 1234.8 becomes 1234.
                var offsetVal = (int)AudioManager.AudioTime;
                offset.TextBox.Text = offsetVal.ToString();
                Keyframe.AudioTime = offsetVal;
                OnChangeTrigger?.Invoke();
            }, Anchor.TopCentre, Anchor.TopCentre);
        AddUIButton(LocalisableString.Interpolate($"+1{GlobalStrings.MilisecondAcronym}"), new Vector2(110, offsetY), new Vector2(100, 40), Colour4.White,
            () =>
            {
                Keyframe.AudioTime += 1;
                offset.TextBox.Text = Keyframe.AudioTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
                OnChangeTrigger?.Invoke();
            }, Anchor.TopCentre, Anchor.TopLeft);
        // Moves the offset past the 40-high button row.
        offsetY += 50;

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Width = 0.9f,
            Alpha = 0.3f,
            Y = offsetY,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.Centre,
        });

        offsetY += 10;

        // add dropdown for easing
        var easingMap = Enum.GetValues<Easing>().ToDictionary(e => e.ToString(), e => e);

        if (!CanOverextend)
        {
            easingMap.Remove(Easing.InOutElastic.ToString());   // Overextends
            easingMap.Remove(Easing.OutElastic.ToString()); // Overextends
            easingMap.Remove(Easing.OutElasticHalf.ToString());  // Overextends
            easingMap.Remove(Easing.OutElasticQuarter.ToString());   // Overextends
            easingMap.Remove(Easing.InElastic.ToString());  // Overextends
        }

        // If the keyframe's easing was filtered out above, it is reset to None so the dropdown's
        // initial selection exists in the map. This changes the keyframe while the panel is being
        // built, without raising OnChangeTrigger.
        if (!easingMap.Values.Contains(Keyframe.Easing))
            Keyframe.Easing = Easing.None;

        // Depth -1 draws the dropdown above its siblings so its open list covers the controls
        // added after it.
        var easingDropdown = new DropDown<Easing>(easingMap, Keyframe.Easing)
        {
            Y = offsetY,
            Width = 340,
            X = 135,
            Depth = -1
        };

        easingDropdown.OnChange += () =>
        {
            Keyframe.Easing = easingDropdown.Selected;
            OnChangeTrigger?.Invoke();
        };

        AddInternal(easingDropdown);

        // The label's centre sits 25 below the row top so it lines up with the dropdown.
        AddInternal(new SpriteText()
        {
            Text = EditorStrings.Easing,
            Anchor = Anchor.TopLeft,
            Origin = Anchor.CentreLeft,
            X = 30,
            Y = offsetY + 25,
            Font = new FontUsage("Varela", 30),
            Colour = GameColors.Secondary
        });

        offsetY += 40;
        return offsetY;
    }

    private void GenerateLayout()
    {
        // Depth 1 keeps the framed background behind the controls, which are added directly to
        // this panel.
        var container = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Masking = true,
            CornerRadius = 10,
            Depth = 1,
            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Colour = Color4.Black.Opacity(0.5f),
                Radius = 10,
                Offset = new Vector2(0, 2)
            },
        };

        // Background fill behind the header and controls.
        container.Add(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });

        var windowHeader = new FlexContainer
        {
            RelativeSizeAxes = Axes.X,
            Height = 40
        };

        windowHeader.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Secondary
        });

        windowHeader.Add(new SpriteText
        {
            Text = EditorStrings.DesignKeyframeInspector,
            Font = new FontUsage("Varela", 30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 20,
            Colour = Color4.Black
        });

        // Clears any running position transforms so they do not fight the manual movement during
        // the drag.
        windowHeader.OnDragStartEvent += e =>
        {
            this.FadeTo(0.8f, 200, Easing.OutQuint);
            this.ScaleTo(1.01f, 200, Easing.OutQuint);
            ClearTransforms(targetMember: "Position");
        };
        // Shared by the drag handler and reset on each drag event, so corrections do not build up
        // between frames.
        var delta = Vector2.Zero;
        // Moves by 1.1 times the pointer delta, then works out a correction that pushes each edge
        // that has crossed the parent's screen-space bounds back inside. For example, a left edge
        // 15 units past the parent's left edge gives delta.X = +15.
        windowHeader.OnDragEvent += e =>
        {
            Position += e.Delta * 1.1f;
            delta = new Vector2(0);
            var quad = ScreenSpaceDrawQuad;
            if (quad.TopLeft.X < Parent!.ScreenSpaceDrawQuad.TopLeft.X)
            {
                delta.X -= quad.TopLeft.X - Parent.ScreenSpaceDrawQuad.TopLeft.X;
            }

            if (quad.TopRight.X > Parent.ScreenSpaceDrawQuad.TopRight.X)
            {
                delta.X -= quad.TopRight.X - Parent.ScreenSpaceDrawQuad.TopRight.X;
            }

            if (quad.TopLeft.Y < Parent.ScreenSpaceDrawQuad.TopLeft.Y)
            {
                delta.Y -= quad.TopLeft.Y - Parent.ScreenSpaceDrawQuad.TopLeft.Y;
            }

            if (quad.BottomLeft.Y > Parent.ScreenSpaceDrawQuad.BottomRight.Y)
            {
                delta.Y -= quad.BottomLeft.Y - Parent.ScreenSpaceDrawQuad.BottomRight.Y;
            }

            Position += delta;
        };
        // Restores full opacity and scale after the drag.
        windowHeader.OnDragEndEvent += _ =>
        {
            this.FadeTo(1f, 500, Easing.OutBounce);
            this.ScaleTo(1f, 500, Easing.OutBounce);
        };

        GenerateCloseButton(windowHeader);
        GenerateJumpButton(windowHeader);

        container.Add(windowHeader);

        AddInternal(container);
    }

    private void GenerateCloseButton(FlexContainer windowHeader)
    {
        var bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.DarkRed
        };

        // At X = -5, the 30-wide close button leaves room for the jump button at X = -40, with 5
        // units between them.
        var closeButton = new FlexContainer
        {
            Width = 30,
            Height = 30,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -5,
            Masking = true,
            CornerRadius = 7.5f,
            Children = new Drawable[]
            {
                bg,
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Times,
                    Size = new Vector2(20),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Colour = Colour4.Black,
                }
            }
        };

        closeButton.OnClickEvent += _ => Close();
        closeButton.OnHoverEvent += _ => bg.FadeColour(Colour4.Pink, 100);
        closeButton.OnHoverLostEvent += _ => bg.FadeColour(Colour4.DarkRed, 100);

        windowHeader.Add(closeButton);
    }

    private void GenerateJumpButton(FlexContainer windowHeader)
    {
        var bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.DarkCyan
        };

        var jumpButton = new FlexContainer
        {
            Width = 30,
            Height = 30,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -40,
            Masking = true,
            CornerRadius = 7.5f,
            Children = new Drawable[]
            {
                bg,
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.LevelDownAlt,
                    Size = new Vector2(20),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Colour = Colour4.Black,
                }
            },
            TooltipText = EditorStrings.JumpToKeyframeTooltip,
        };

        jumpButton.OnClickEvent += _ =>
        {
            // Seeks playback to the keyframe's time; nothing happens when there is no current
            // track.
            AudioManager.CurrentTrack?.Seek(Keyframe.AudioTime);
        };
        jumpButton.OnHoverEvent += _ => bg.FadeColour(Colour4.Cyan, 100);
        jumpButton.OnHoverLostEvent += _ => bg.FadeColour(Colour4.DarkCyan, 100);

        windowHeader.Add(jumpButton);
    }

    public void Close()
    {
        // OnMenuClosed fires before the exit animation. Expire removes the panel once its latest
        // transform ends, so the 200 ms fade-out still plays.
        OnMenuClosed?.Invoke(Keyframe);
        this.FadeOut(200, Easing.OutQuint);
        this.ScaleTo(0.8f, 200, Easing.OutQuint);
        Expire();
    }

    public void AttachOnDelete(Action<DesignKeyframe> action)
    {
        // Handlers already in the invocation list, compared by delegate equality, are not added
        // twice.
        if (OnKeyframeDeleted?.GetInvocationList().Contains(action) == true)
            return;

        OnKeyframeDeleted += action;
    }

    /// <summary>
    /// Shortcut for adding a UIButton with the given layout to this panel's internal children.
    /// </summary>
    private void AddUIButton(LocalisableString text, Vector2 position, Vector2 size, Colour4 color, Action action, Anchor anchor = Anchor.TopLeft, Anchor origin = Anchor.TopLeft) => AddInternal(new UIButton(text, position, size, color, action, anchor, origin));

    #region parses with notifs

    /// <summary>
    /// On failure, shows a 3-second error alert and outputs the fallback so callers can use the
    /// result either way.
    /// </summary>
    private bool TryParseInt(string text, int fallback, out int result)
    {
        if (int.TryParse(text, out result))
            return true;
        Overlays.ShowAlert(EditorStrings.OffsetDecimalError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    private bool TryParseFloat(string text, float fallback, out float result)
    {
        // NumberStyles.Any with the invariant culture also accepts signs, group separators and
        // exponents; for example, "1e3" parses to 1000.
        if (float.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,
                out result))
            return true;
        Overlays.ShowAlert(EditorStrings.BpmDecimalError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    /// <summary>
    /// Zero counts as valid; negative values show an alert and output the fallback.
    /// </summary>
    private bool ValidateNonNegative(double value, double fallback, out double result)
    {
        if (value >= 0)
        {
            result = value;
            return true;
        }

        Overlays.ShowAlert(EditorStrings.OffsetNegativeError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    private PairTextBox CreatePairTextBox(LocalisableString title, LocalisableString placeholder, string text, float x,
        float y)
    {
        // The width of 1035 is overridden to 450 by GenerateStandardControls after creation.
        return new PairTextBox
        {
            Width = 1035,
            Title = title,
            Placeholder = placeholder,
            Text = text,
            X = x,
            Y = y
        };
    }

    #endregion
}
