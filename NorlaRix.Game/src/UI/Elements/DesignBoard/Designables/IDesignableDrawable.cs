/*
 * Lists the properties the design board reads and writes on any placed element, so that containers
 * and text can be positioned, styled, animated by keyframes and duplicated in the same way.
 */
using System.Collections.Generic;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Designables;

public interface IDesignableDrawable
{
    int ID { get; set; }
    float X { get; set; }
    float Y { get; set; }
    float Width { get; set; }
    float Height { get; set; }
    float CornerRadius { get; set; }
    float BorderThickness { get; set; }
    float ShadowRadius { get; set; }
    float Depth { get; set; }
    float Alpha { get; set; }
    float Rotation { get; set; }
    float ScaleX { get; set; }
    float ScaleY { get; set; }
    Colour4 Colour { get; set; }
    Colour4 BorderColour { get; set; }
    Colour4 ShadowColour { get; set; }
    bool ShadowAdditive { get; set; }
    List<Keyframe> KeyFrames { get; set; }
    /// <summary>
    /// The implementations shown return a new element whose keyframe list is a separate list.
    /// </summary>
    IDesignableDrawable Clone();
}
