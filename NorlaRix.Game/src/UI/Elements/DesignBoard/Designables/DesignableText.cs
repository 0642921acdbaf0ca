/*
 * Adapts osu!framework's SpriteText to IDesignableDrawable so that text can sit on the design
 * board beside other elements. Font family, italics and size are held together in one FontUsage,
 * so each of those setters rebuilds it from the other current values. Contract members that have
 * no text counterpart return fixed values and discard writes, and the shadow radius becomes an
 * on/off switch.
 */
using System.Collections.Generic;
using NorlaRix.Common.Skinning.Layers.Structures;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Designables;

public partial class DesignableText : SpriteText, IDesignableDrawable
{
    public string Text
    {
        get => base.Text.ToString();
        set => base.Text = value;
    }

    public string Font
    {
        get => ((SpriteText)this).Font.Family;
        // Uses the drawable's current Height as the font size. With Height 24 and Italic on,
        // setting Font to Arial gives an Arial font at size 24 in italics.
        set => ((SpriteText)this).Font = (new FontUsage(value, Height, null, Italic));
    }

    public bool Italic
    {
        get => ((SpriteText)this).Font.Italics;
        set => ((SpriteText)this).Font = (new FontUsage(Font, Height, italics: value));
    }

    public int ID { get; set; }

    public float ShadowRadius
    {
        // Any radius above zero turns the shadow on, and zero or less turns it off. Writing 4.5
        // therefore reads back as 1.
        get => ((SpriteText)this).Shadow ? 1 : 0;
        set => ((SpriteText)this).Shadow = value > 0;
    }

    public Colour4 ShadowColour
    {
        get => ((SpriteText)this).ShadowColour;
        set => ((SpriteText)this).ShadowColour = value;
    }

    public bool ShadowAdditive
    {
        // Additive shadows, border colour, corner radius, border thickness and the contract width
        // have no text equivalent: reads return fixed values and writes are ignored.
        get => false;
        set
        {
        }
    }

    float IDesignableDrawable.Width
    {
        get => Width;
        set
        {
        }
    }

    float IDesignableDrawable.Height
    {
        get => Height;
        // Height through the contract sets the font size, and this rebuild passes italics along.
        set => (((SpriteText)this).Font) = new FontUsage(Font, value, italics: Italic);
    }

    public float ScaleX
    {
        get => Scale.X;
        set => Scale = new Vector2(value, ScaleY);
    }

    public float ScaleY
    {
        get => Scale.Y;
        set => Scale = new Vector2(ScaleX, value);
    }

    Colour4 IDesignableDrawable.Colour
    {
        get => (Colour4)((SpriteText)this).Colour;
        set => ((SpriteText)this).Colour = value;
    }

    Colour4 IDesignableDrawable.BorderColour
    {
        get => Colour4.White;
        set
        {
        }
    }

    float IDesignableDrawable.Rotation
    {
        get => Rotation;
        set => Rotation = value;
    }

    List<Keyframe> IDesignableDrawable.KeyFrames { get; set; } = [];

    public float CornerRadius
    {
        get => 0;
        set { }
    }

    public float BorderThickness
    {
        get => 0;
        set { }
    }

    public IDesignableDrawable Clone()
    {
        // Width and Height here bind to the public SpriteText members, not the explicit contract
        // ones. Height therefore sets the drawable height directly instead of rebuilding the font.
        var clone = new DesignableText(ID, Text, Font, Italic)
        {
            Anchor = Anchor,
            Origin = Origin,
            Colour = Colour,
            ShadowColour = ShadowColour,
            ShadowRadius = ShadowRadius,
            Rotation = Rotation,
            Scale = Scale,
            X = X,
            Y = Y,
            Width = Width,
            Height = Height,
            Depth = Depth,
            Alpha = Alpha,
        };

        ((IDesignableDrawable)clone).KeyFrames = new List<Keyframe>(((IDesignableDrawable)this).KeyFrames);

        return clone;
    }
}
