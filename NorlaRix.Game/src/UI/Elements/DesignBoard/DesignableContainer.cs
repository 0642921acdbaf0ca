/*
 * Backs each designable board element with a framework container and exposes its drawable
 * properties through IDesignableDrawable. It adds shadow and per-axis scale accessors, and a Clone
 * method. The three shadow properties share one EdgeEffectParameters value: each setter rebuilds
 * it from the current values of the other two and forces a hollow effect. Clone picks the concrete
 * subtype by runtime type name, then copies layout, colour, effect and transform state onto the
 * new instance.
 */
using NorlaRix.Common;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using System;
using System.Collections.Generic;

namespace NorlaRix.Game.UI.Elements.DesignBoard
{
    partial class DesignableContainer : Container, IDesignableDrawable
    {
        /// <summary>
        /// Identifier passed in through subtype constructors and carried over unchanged by Clone.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Setting any one of the three shadow properties keeps the other two, so they can be set
        /// in any order. Each write replaces the whole edge effect and sets Hollow to true.
        /// </summary>
        public float ShadowRadius { get => EdgeEffect.Radius; set => EdgeEffect = new EdgeEffectParameters { Radius = value, Colour = EdgeEffect.Colour, Type = EdgeEffect.Type, Hollow = true, }; }
        public osu.Framework.Graphics.Colour4 ShadowColour { get => EdgeEffect.Colour; set => EdgeEffect = new EdgeEffectParameters { Radius = EdgeEffect.Radius, Colour = value, Type = EdgeEffect.Type, Hollow = true }; }
        public bool ShadowAdditive { get => EdgeEffect.Type == EdgeEffectType.Glow; set => EdgeEffect = new EdgeEffectParameters { Radius = EdgeEffect.Radius, Colour = EdgeEffect.Colour, Type = (value ? EdgeEffectType.Glow : EdgeEffectType.Shadow), Hollow = true, }; }

        /// <summary>
        /// Explicit implementations forward the interface members to the drawable's own properties,
        /// so edits made through the interface change what is drawn.
        /// </summary>
        float IDesignableDrawable.X { get => base.X; set => base.X = value; }

        float IDesignableDrawable.Y { get => base.Y; set => base.Y = value; }
        float IDesignableDrawable.CornerRadius { get => base.CornerRadius; set => base.CornerRadius = value; }
        float IDesignableDrawable.BorderThickness { get => base.BorderThickness; set => base.BorderThickness = value; }
        float IDesignableDrawable.Depth { get => base.Depth; set => base.Depth = value; }
        Colour4 IDesignableDrawable.Colour { get => base.Colour; set => base.Colour = value; }
        Colour4 IDesignableDrawable.BorderColour { get => base.BorderColour; set => base.BorderColour = value; }
        float IDesignableDrawable.Rotation { get => base.Rotation; set => base.Rotation = value; }
        /// <summary>
        /// Each scale axis is written by rebuilding the vector with the other axis's current value,
        /// so setting ScaleX leaves ScaleY untouched.
        /// </summary>
        public float ScaleX { get => base.Scale.X; set => base.Scale = new osuTK.Vector2(value, ScaleY); }
        public float ScaleY { get => base.Scale.Y; set => base.Scale = new osuTK.Vector2(ScaleX, value); }

        List<Keyframe> IDesignableDrawable.KeyFrames { get; set; } = null!;

        public IDesignableDrawable Clone()
        {
            // Only DesignableSprite, whose Path is passed to the copy, and DesignableBox can be
            // cloned; any other runtime type name throws InvalidCastException.
            var ret = GetType().Name switch
            {
                "DesignableSprite" => (DesignableContainer)(new DesignableSprite(ID, ((DesignableSprite)(object)this).Path)),
                "DesignableBox" => (DesignableContainer)(new DesignableBox(ID)),
                _ => throw new InvalidCastException(),
            };
            ret.Anchor = Anchor;
            ret.Origin = Origin;
            ret.Colour = Colour;
            ret.BorderColour = BorderColour;
            ret.BorderThickness = BorderThickness;
            ret.CornerRadius = CornerRadius;
            ret.ShadowAdditive = ShadowAdditive;
            ret.ShadowColour = ShadowColour;
            ret.ShadowRadius = ShadowRadius;
            ret.Rotation = Rotation;
            ret.Scale = Scale;
            ret.X = X;
            ret.Y = Y;
            ret.Width = Width;
            ret.Height = Height;
            ret.Depth = Depth;
            ret.Alpha = Alpha;
            ((IDesignableDrawable)ret).KeyFrames = new List<Keyframe>(((IDesignableDrawable)this).KeyFrames);
            return ret;
        }
    }
}
