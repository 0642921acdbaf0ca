/*
 * Holds one animation keyframe for a designable element: a time offset, the element ID, the full
 * set of visual properties at that moment, and per-group easing choices. Keyframes sort by offset
 * alone through CompareTo, while Equals compares every field. Easings groups six framework easing
 * values, one per property group, and each starts as Easing.None.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Primitives;
using osuTK;
using System;

namespace NorlaRix.Game.UI.Elements.DesignBoard
{
    public struct Keyframe : IComparable<Keyframe>
    {
        /// <summary>
        /// Sort key for CompareTo. Two keyframes with the same offset compare as equal in order
        /// even when every other field differs.
        /// </summary>
        public long Offset { get; set; }
        public int ID { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float CornerRadius { get; set; }
        public float BorderThickness { get; set; }
        public float ShadowRadius { get; set; }
        public float Alpha { get; set; }
        public float Rotation { get; set; }
        public osu.Framework.Graphics.Colour4 Colour { get; set; }
        public osu.Framework.Graphics.Colour4 BorderColour { get; set; }
        public osu.Framework.Graphics.Colour4 ShadowColour { get; set; }
        public bool ShadowAdditive { get; set; }
        public Easings Easings { get; set; }

        /// <summary>
        /// Copies every field, but Easings is a class, so the clone shares the same Easings object
        /// rather than getting a copy from Easings.Clone.
        /// </summary>
        public Keyframe Clone()
        {
            return new()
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
                Easings = Easings,
            };
        }

        public int CompareTo(Keyframe other)
        {
            return Offset.CompareTo(other.Offset);
        }

        public bool Equals(Keyframe other)
        {
            // Easings is compared with ==, which is reference equality for this class. Two
            // keyframes whose easing values are identical but held in different Easings objects
            // are therefore not equal.
            return Offset == other.Offset && ID == other.ID && X == other.X && Y == other.Y && ScaleX == other.ScaleX && ScaleY == other.ScaleY && Width == other.Width && Height == other.Height && CornerRadius == other.CornerRadius && BorderThickness == other.BorderThickness && ShadowColour == other.ShadowColour && ShadowAdditive == other.ShadowAdditive && Alpha == other.Alpha && Rotation == other.Rotation && Colour == other.Colour && BorderColour == other.BorderColour && Easings == other.Easings && ShadowRadius == other.ShadowRadius;
        }
    }

    public class Easings
    {
        /// <summary>
        /// Copies the six enum values into a new object, so changing the copy does not alter the
        /// original.
        /// </summary>
        public Easings Clone()
        {
            return new()
            {
                Position = Position,
                Size = Size,
                Effects = Effects,
                Alpha = Alpha,
                Rotation = Rotation,
                Colours = Colours,
            };
        }

        public osu.Framework.Graphics.Easing Position { get; set; } = Easing.None;
        public osu.Framework.Graphics.Easing Size { get; set; } = Easing.None;
        public osu.Framework.Graphics.Easing Effects { get; set; } = Easing.None;
        public osu.Framework.Graphics.Easing Alpha { get; set; } = Easing.None;
        public osu.Framework.Graphics.Easing Rotation { get; set; } = Easing.None;
        public osu.Framework.Graphics.Easing Colours { get; set; } = Easing.None;
    }
}
