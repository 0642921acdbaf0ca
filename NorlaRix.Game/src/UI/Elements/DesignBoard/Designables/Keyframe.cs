/*
 * Stores one animation step for a designable: the property values it should have at time Offset,
 * plus the easing to use for each property group. Keyframes sort by Offset alone through
 * CompareTo, while Equals compares every field. Easings is a class, so a keyframe and its clone
 * refer to the same Easings instance unless that instance is cloned separately.
 */
using System;
using NorlaRix.Common.Skinning.Layers.Structures;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Effects;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Designables;

public struct Keyframe : IComparable<Keyframe>
{
    public long Offset { get; set; }
    public int ID { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    internal float Width { get; set; }
    internal float Height { get; set; }
    public float ScaleX { get; set; }
    public float ScaleY { get; set; }
    public float CornerRadius { get; set; }
    public float BorderThickness { get; set; }
    public float ShadowRadius { get; set; }
    public float Alpha { get; set; }
    public float Rotation { get; set; }
    public Colour4 Colour { get; set; }
    public Colour4 BorderColour { get; set; }
    public Colour4 ShadowColour { get; set; }
    public bool ShadowAdditive { get; set; }
    /// <summary>
    /// Init-only, so the easing set is chosen when the keyframe is created. Its members can still
    /// be changed through the shared reference.
    /// </summary>
    public Easings Easings { get; init; }

    public Keyframe Clone()
    {
        return new Keyframe
        {
            Offset = Offset,
            ID = ID,
            X = X,
            Y = Y,
            ScaleX = ScaleX,
            ScaleY = ScaleY,
            Width = Width,
            Height = Height,
            CornerRadius = CornerRadius,
            BorderThickness = BorderThickness,
            ShadowColour = ShadowColour,
            ShadowAdditive = ShadowAdditive,
            ShadowRadius = ShadowRadius,
            Alpha = Alpha,
            Rotation = Rotation,
            Colour = Colour,
            BorderColour = BorderColour,
            Easings = Easings
        };
    }

    /// <summary>
    /// Keyframes at the same Offset compare as equal here even when their values differ, so this
    /// method leaves their order after a sort open.
    /// </summary>
    public int CompareTo(Keyframe other)
    {
        return Offset.CompareTo(other.Offset);
    }

    /// <summary>
    /// Floats are compared exactly and Easings by reference. The struct does not declare
    /// IEquatable, so only direct calls reach this method.
    /// </summary>
    public bool Equals(Keyframe other)
    {
        return Offset == other.Offset && ID == other.ID && X == other.X && Y == other.Y && ScaleX == other.ScaleX
               && ScaleY == other.ScaleY && Width == other.Width && Height == other.Height &&
               CornerRadius == other.CornerRadius && BorderThickness == other.BorderThickness &&
               ShadowColour == other.ShadowColour && ShadowAdditive == other.ShadowAdditive && Alpha == other.Alpha &&
               Rotation == other.Rotation && Colour == other.Colour && BorderColour == other.BorderColour &&
               Easings == other.Easings && ShadowRadius == other.ShadowRadius;
    }
}

public class Easings
{
    public Easing Position { get; set; }
    public Easing Size { get; set; }
    public Easing Effects { get; set; }
    public Easing Alpha { get; set; }
    public Easing Rotation { get; set; }
    public Easing Colours { get; set; }

    public Easings Clone()
    {
        return new Easings
        {
            Position = Position, Size = Size, Effects = Effects, Alpha = Alpha, Rotation = Rotation, Colours = Colours
        };
    }
}
