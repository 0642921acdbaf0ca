/*
 * Renders one editor timeline row for a designable element: a rounded bar with a circular colour
 * swatch, the element's name and a right-aligned readout of its position and scaled size. At load
 * the element's keyframes go to a processor. Each frame, while the audio time lies inside the
 * element's start and end times, the processor evaluates them and calls setters from a per-type
 * table. Those setters write the private Design* state, which Update then copies onto the swatch
 * and the readout.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.View.ActiveDesignables;

public partial class ActiveDesignDrawable<T>(T source, BindableDouble audioTime) : Container where T : DesignableElement
{
    public T DesignSource { get; } = source;
    public BindableDouble AudioTime { get; } = audioTime;

    [BackgroundDependencyLoader]
    private void Load()
    {
        // X is relative, so 0.05 together with the 0.9 relative width leaves a 5% margin on each
        // side of the row.
        RelativePositionAxes = Axes.X;

        Width = 0.9f;
        X = 0.05f;

        RelativeSizeAxes = Axes.X;
        
        // Height follows the content: the 40-unit bar added here, plus anything a subclass adds
        // below it.
        AutoSizeAxes = Axes.Y;
        
        AddInternal(MainContainer = new Container
        {
            RelativeSizeAxes = Axes.X,
            Masking = true,
            Height = 40,
            CornerRadius = 10,
            Children =
            [
                new Box {RelativeSizeAxes = Axes.Both, Depth = 1f, Colour = GameColors.Foreground1},
                Indicator = new CircularContainer
                {
                    Size = new Vector2(30),
                    Masking = true,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 10,
                    BorderThickness = 3,
                    BorderColour = Colour4.White,
                    Children =
                    [
                        new Box
                        {
                            Colour = Colour4.White.Opacity(0),
                            Depth = 1,
                            RelativeSizeAxes = Axes.Both
                        },
                        AlphaIndicator = new Box {RelativeSizeAxes = Axes.Both}
                    ]
                },
                new SpriteText {Text = DesignSource.ToString(), Font = new FontUsage("Varela", 30), Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, X = 45},
                PosSizeIndicator = new SpriteText
                {
                    Text = FormatSizeIndicator(), Font = new FontUsage("Varela", 25), Anchor = Anchor.CentreRight, Origin = Anchor.CentreRight, X = -7.5f,
                    Colour = GameColors.Primary,
                    Depth = -1
                },
                PosSizeMask = new Container
                {
                    RelativeSizeAxes = Axes.Y,
                    Anchor = Anchor.CentreRight,
                    Origin = Anchor.CentreRight,
                    Depth = -0.5f,
                    Children =
                    [
                        new Box{RelativeSizeAxes = Axes.Both, Colour = GameColors.Foreground1},
                        new Box
                        {
                            RelativeSizeAxes = Axes.Y,
                            Origin = Anchor.TopRight,
                            Width = 40,
                            Colour = ColourInfo.GradientHorizontal(GameColors.Foreground1.Opacity(0), GameColors.Foreground1)
                        }
                    ]
                }
            ]
        });
        
        // Must run before the first Update, which asks the processor for state at the current
        // time.
        KeyFrameProcessor.SetKeyFrames(DesignSource.Keyframes);
    }

    protected override void Update()
    {
        base.Update();

        // Outside the element's active window nothing is recomputed, so the swatch and readout
        // keep the values they had last.
        if (AudioTime.Value < DesignSource.StartTime || AudioTime.Value > DesignSource.EndTime)
        {
            return;
        }

        // Runs the setters in the KeyFrameProcessor table against this row, filling
        // DesignPosition, DesignSize, DesignScale, DesignAlpha and DesignColour before they are
        // read below.
        KeyFrameProcessor.ComputeStateFor(this, AudioTime.Value);

        Indicator.Colour = DesignColour;
        AlphaIndicator.Alpha = DesignAlpha;
        PosSizeIndicator.Text = FormatSizeIndicator();
        // The mask tracks the text width plus 10. Its opaque fill at Depth -0.5 draws above the
        // name text but under the readout at Depth -1, so it covers any part of a long name that
        // would run under the readout, and the gradient box fades in just to its left.
        PosSizeMask.Width = PosSizeIndicator.DrawWidth + 10;
    }

    private string FormatSizeIndicator()
    {
        // Position is rounded to whole units; size is multiplied by scale and rounded to two
        // decimals. For example, position (12.6, 3.2), size (100, 50) and scale (1.5, 1) give
        // "13:3 (150x50)".
        return $"{Math.Round(DesignPosition.X)}:{Math.Round(DesignPosition.Y)} ({Math.Round(DesignSize.X * DesignScale.X, 2)}x{Math.Round(DesignSize.Y * DesignScale.Y, 2)})";
    }

    private CircularContainer Indicator { get; set; }
    private Box AlphaIndicator { get; set; }
    private SpriteText PosSizeIndicator { get; set; }
    private Container PosSizeMask { get; set; }
    private Container MainContainer { get; set; }

    /// <summary>
    /// Position and size stay zero until X, Y, Width or Height keyframes set them.
    /// </summary>
    private Vector2 DesignPosition { get; set; } = Vector2.Zero;
    private Vector2 DesignSize { get; set; } = Vector2.Zero;
    /// <summary>
    /// Starts at one, so the size reads as it is until a ScaleX or ScaleY keyframe sets it.
    /// </summary>
    private Vector2 DesignScale { get; set; } = Vector2.One;
    /// <summary>
    /// Starts at zero, so the swatch fill is invisible until an Alpha keyframe is applied.
    /// </summary>
    private float DesignAlpha { get; set; }
    private Colour4 DesignColour { get; set; }
    
    /// <summary>
    /// Maps each transformation type to a setter that the processor calls with the evaluated value.
    /// The with expressions replace one component and keep the other. The casts unbox, so numeric
    /// values must arrive boxed as float and colours as Colour4.
    /// </summary>
    protected DesignKeyframeProcessor<ActiveDesignDrawable<T>> KeyFrameProcessor { get; } = new() 
    {
        { DesignableTransformationType.X, (drawable, value) => { drawable.DesignPosition = drawable.DesignPosition with { X = (float) value }; } },
        { DesignableTransformationType.Y, (drawable, value) => { drawable.DesignPosition = drawable.DesignPosition with { Y = (float) value }; } },
        { DesignableTransformationType.Rotation, _actionIgnore },
        { DesignableTransformationType.Height, (drawable, value) => { drawable.DesignSize = drawable.DesignSize with { Y = (float) value }; } },
        { DesignableTransformationType.Width, (drawable, value) => { drawable.DesignSize = drawable.DesignSize with { X = (float) value }; } },
        { DesignableTransformationType.ScaleX, (drawable, value) => { drawable.DesignScale = drawable.DesignScale with { X = (float) value }; } },
        { DesignableTransformationType.ScaleY, (drawable, value) => { drawable.DesignScale = drawable.DesignScale with { Y = (float) value }; } },
        { DesignableTransformationType.CornerRadius, _actionIgnore },
        { DesignableTransformationType.BorderThickness, _actionIgnore },
        { DesignableTransformationType.ShadowRadius, _actionIgnore },
        { DesignableTransformationType.Alpha, (drawable, value) => {drawable.DesignAlpha = (float) value;} },
        { DesignableTransformationType.Colour, (drawable, value) => {drawable.DesignColour = (Colour4) value;} },
        { DesignableTransformationType.BorderColour, _actionIgnore },
        { DesignableTransformationType.ShadowColour, _actionIgnore },
    };

    /// <summary>
    /// Shared no-op for types this row does not display, such as rotation, corner radius, borders
    /// and shadows.
    /// </summary>
    private static readonly Action<ActiveDesignDrawable<T>, object> _actionIgnore = (_, _) => { };
}
