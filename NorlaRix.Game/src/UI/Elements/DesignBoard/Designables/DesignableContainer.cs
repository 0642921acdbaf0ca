/*
 * Lets the design board edit an osu!framework Container through IDesignableDrawable. Shadow
 * settings live in the container's EdgeEffect, the two scale axes in its Scale vector, and colours
 * are converted between Colour4 and ColourInfo by casts. Clone picks the concrete subclass from
 * the runtime type name and then copies each editable property across.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.UI.Elements.Editor.Elements.Bottombar.Sections;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Designables;

public partial class DesignableContainer : Container, IDesignableDrawable
{
    public int ID { get; set; }

    public float ShadowRadius
    {
        get => EdgeEffect.Radius;
        // EdgeEffect is replaced as a whole. Each shadow setter rebuilds it from the current
        // radius, colour and type and changes only its own field, so the three setters can run in
        // any order.
        set => EdgeEffect = new EdgeEffectParameters
        {
            Radius = value,
            Colour = EdgeEffect.Colour,
            Type = EdgeEffect.Type
        };
    }

    public Colour4 ShadowColour
    {
        get => (Colour4)EdgeEffect.Colour;
        set => EdgeEffect = new EdgeEffectParameters
        {
            Radius = EdgeEffect.Radius,
            Colour = (SRGBColour)value,
            Type = EdgeEffect.Type
        };
    }

    public bool ShadowAdditive
    {
        // Reads true only for Glow, so Shadow or any other edge effect type reads false. Writing
        // false always sets Shadow.
        get => EdgeEffect.Type == EdgeEffectType.Glow;
        set => EdgeEffect = new EdgeEffectParameters
        {
            Radius = EdgeEffect.Radius,
            Colour = EdgeEffect.Colour,
            Type = value ? EdgeEffectType.Glow : EdgeEffectType.Shadow
        };
    }

    public float ScaleX
    {
        get => Scale.X;
        // Keeps the other axis: with Scale (2, 3), setting ScaleX to 5 gives (5, 3).
        set => Scale = new Vector2(value, ScaleY);
    }

    public float ScaleY
    {
        get => Scale.Y;
        set => Scale = new Vector2(ScaleX, value);
    }

    Colour4 IDesignableDrawable.Colour
    {
        get => (Colour4)Colour;
        set => Colour = (ColourInfo)value;
    }

    Colour4 IDesignableDrawable.BorderColour
    {
        get => (Colour4)BorderColour;
        set => BorderColour = (ColourInfo)value;
    }


    float IDesignableDrawable.Rotation
    {
        get => Rotation;
        set => Rotation = value;
    }

    List<Keyframe> IDesignableDrawable.KeyFrames { get; set; } = [];



    public IDesignableDrawable Clone()
    {
        // Matches on the exact type name, so only DesignableSprite and DesignableBox can be
        // cloned. DesignableContainer itself or any other subclass throws InvalidCastException.
        DesignableContainer clone = GetType().Name switch
        {
            nameof(DesignableSprite) => new DesignableSprite(ID, ((DesignableSprite)(object)this).Path),
            nameof(DesignableBox) => new DesignableBox(ID),
            _ => throw new InvalidCastException()
        };

        // After all properties are copied, the keyframe list is swapped for a new list of Keyframe
        // values, so adding or removing keyframes on one element leaves the other's list
        // unchanged.
        clone.Anchor = Anchor;
        clone.Origin = Origin;
        clone.Colour = Colour;
        clone.BorderColour = BorderColour;
        clone.BorderThickness = BorderThickness;
        clone.CornerRadius = CornerRadius;
        clone.ShadowAdditive = ShadowAdditive;
        clone.ShadowColour = ShadowColour;
        clone.ShadowRadius = ShadowRadius;
        clone.Rotation = Rotation;
        clone.X = X;
        clone.Y = Y;
        clone.Width = Width;
        clone.Height = Height;
        clone.Depth = Depth;
        // ScaleX and ScaleY are copied here.
        clone.ScaleX = ScaleX;
        clone.ScaleY = ScaleY;
        clone.Alpha = Alpha;
        ((IDesignableDrawable)clone).KeyFrames = new List<Keyframe>(((IDesignableDrawable)this).KeyFrames);

        return clone;
    }
}
