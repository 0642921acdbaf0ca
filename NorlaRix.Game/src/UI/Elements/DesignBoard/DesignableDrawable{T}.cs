/*
 * Base for drawables that show one design element. It wires each transformation type to a property
 * setter on itself and drives those setters from the element's keyframes against an audio time.
 * The constructor builds the processor and sets fixed defaults: centred anchor and origin,
 * masking, a black shadow edge effect and a depth taken from the element. LoadComplete loads the
 * keyframes through InvalidateContent. Update sets alpha to 0 every frame and then, only while the
 * time lies within StartTime to EndTime, reapplies the keyframed values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osuTK;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

public abstract class DesignableDrawable<T> : DesignableDrawable
    where T : DesignableElement
{
    private readonly T _element;

    public sealed override Anchor Origin { get; set; }

    protected DesignableDrawable(T element)
    {
        // Numeric setters use Convert.ToSingle, so boxed float, double or int values all work.
        // Colour setters cast directly and need a boxed Colour4. ScaleX, ScaleY and the shadow
        // entries copy the current struct and replace one member, so the other component is kept.
        KeyFrameProcessor = new DesignKeyframeProcessor<DesignableDrawable<T>>
        {
            { DesignableTransformationType.X, static (drawable, value) => drawable.X = Convert.ToSingle(value) },
            { DesignableTransformationType.Y, static (drawable, value) => drawable.Y = Convert.ToSingle(value) },
            { DesignableTransformationType.Rotation, static (drawable, value) => drawable.Rotation = Convert.ToSingle(value) },
            { DesignableTransformationType.Height, static (drawable, value) => drawable.Height = Convert.ToSingle(value) },
            { DesignableTransformationType.Width, static (drawable, value) => drawable.Width = Convert.ToSingle(value) },
            { DesignableTransformationType.ScaleX, static (drawable, value) => drawable.Scale = drawable.Scale with { X = Convert.ToSingle(value) } },
            { DesignableTransformationType.ScaleY, static (drawable, value) => drawable.Scale = drawable.Scale with { Y = Convert.ToSingle(value) } },
            { DesignableTransformationType.CornerRadius, static (drawable, value) => drawable.CornerRadius = Convert.ToSingle(value) },
            { DesignableTransformationType.BorderThickness, static (drawable, value) => drawable.BorderThickness = Convert.ToSingle(value) },
            { DesignableTransformationType.ShadowRadius, static (drawable, value) => drawable.EdgeEffect = drawable.EdgeEffect with { Radius = Convert.ToSingle(value) } },
            { DesignableTransformationType.Alpha, static (drawable, value) => drawable.Alpha = Convert.ToSingle(value) },
            { DesignableTransformationType.Colour, static (drawable, value) => drawable.Colour = (ColourInfo)(Colour4)value },
            { DesignableTransformationType.BorderColour, static (drawable, value) => drawable.BorderColour = (ColourInfo)(Colour4)value },
            { DesignableTransformationType.ShadowColour, static (drawable, value) => drawable.EdgeEffect = drawable.EdgeEffect with { Colour = (SRGBColour)(Colour4)value } },
        };
        _element = element;
        // Keeps the drawable counted as present even while Alpha is 0, which Update sets every
        // frame.
        AlwaysPresent = true;
        Masking = true;
        Depth = element.DrawDepth;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        // Falls back to the element's ToString when it has no name.
        Name = element.Name ?? element.ToString();
        EdgeEffect = new EdgeEffectParameters
        {
            Colour = Colour4.Black,
            Type = EdgeEffectType.Shadow
        };
    }

    public override T Element => _element;

    public required BindableDouble AudioTime { get; [MemberNotNull(nameof(AudioTime))] init; }

    public override DesignableTransformationType[] AvailableActions => KeyFrameProcessor.AvailableActions;

    protected DesignKeyframeProcessor<DesignableDrawable<T>> KeyFrameProcessor { get; }

    protected override void LoadComplete()
    {
        base.LoadComplete();
        InvalidateContent();
    }

    protected override void Update()
    {
        base.Update();
        var time = AudioTime.Value;
        // Reset before the keyframes run, so an element without an Alpha keyframe stays invisible
        // even inside its time range. With StartTime 1000 and EndTime 2000, time 2500 returns here
        // hidden.
        Alpha = 0;
        if (time < Element.StartTime || time > Element.EndTime)
        {
            return;
        }

        KeyFrameProcessor.ComputeStateFor(this, time);
    }

    /// <summary>
    /// Call after editing Element.Keyframes; it regroups the keyframes, but the cached
    /// AvailableActions array does not change.
    /// </summary>
    public override void InvalidateContent()
    {
        KeyFrameProcessor.SetKeyFrames(Element.Keyframes);
    }
}
