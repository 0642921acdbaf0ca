/*
 * Exposes a SpriteText through the IDesignableDrawable properties the editor reads and writes.
 * Font, italics and the interface's Height all rebuild one FontUsage, so each of them keeps the
 * other two values. Properties with no text equivalent read back as fixed values and ignore
 * writes. Clone copies the visual state and gives the copy its own keyframe list.
 */
using System.Collections.Generic;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

internal partial class DesignableText : SpriteText, IDesignableDrawable
{
    public new string Text
    {
        get => base.Text.ToString();
        set => base.Text = value;
    }

    public string Font
    {
        get => base.Font.Family;
        // The font size is taken from the current Height, so changing the family keeps both the
        // size and the italics.
        set => base.Font = new FontUsage(value, Height, italics: Italic);
    }

    public bool Italic
    {
        get => base.Font.Italics;
        set => base.Font = new FontUsage(Font, Height, italics: value);
    }

    public int ID { get; set; }

    public float ShadowRadius
    {
        // The shadow is a plain on/off switch: any radius above 0 turns it on. A write of 4.5
        // therefore reads back as 1, and a write of 0 reads back as 0.
        get => Shadow ? 1 : 0;
        set => Shadow = value > 0;
    }

    public new Colour4 ShadowColour
    {
        get => base.ShadowColour;
        set => base.ShadowColour = value;
    }

    public bool ShadowAdditive
    {
        get => false;
        set { }
    }

    float IDesignableDrawable.Width
    {
        get => base.Width;
        // Writes are ignored; the text's width follows its content.
        set { }
    }

    float IDesignableDrawable.Height
    {
        get => base.Height;
        // Setting height resizes the font, and this rebuild passes italics along.
        set => base.Font = new FontUsage(Font, value, italics: Italic);
    }

    Colour4 IDesignableDrawable.Colour
    {
        get => base.Colour;
        set => base.Colour = value;
    }

    Colour4 IDesignableDrawable.BorderColour
    {
        get => Colour4.White;
        set { }
    }

    float IDesignableDrawable.Rotation
    {
        get => base.Rotation;
        set => base.Rotation = value;
    }

    public float ScaleX
    {
        get => base.Scale.X;
        // Each axis setter rebuilds the scale vector with the other axis's current value. For
        // example, ScaleX = 2 on a scale of (1, 3) gives (2, 3).
        set => base.Scale = new Vector2(value, ScaleY);
    }

    public float ScaleY
    {
        get => base.Scale.Y;
        set => base.Scale = new Vector2(ScaleX, value);
    }

    List<Keyframe> IDesignableDrawable.KeyFrames { get; set; }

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
        // The keyframe list is copied into a new list, so adding or removing frames on the clone
        // leaves this object's list unchanged.
        var result = new DesignableText(ID, Text, Font, Italic)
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
            Alpha = Alpha
        };
        ((IDesignableDrawable)result).KeyFrames = new List<Keyframe>(((IDesignableDrawable)this).KeyFrames);

        return result;
    }

    float IDesignableDrawable.X
    {
        get => base.X;
        set => base.X = value;
    }

    float IDesignableDrawable.Y
    {
        get => base.Y;
        set => base.Y = value;
    }

    float IDesignableDrawable.Depth
    {
        get => base.Depth;
        set => base.Depth = value;
    }
}
