/*
 * The properties a design keyframe can animate: position, rotation, size, scale, corner, border,
 * shadow, alpha and colours, plus three scenery entries. Values follow declaration order.
 */
namespace NorlaRix.Game.Enums.Design;

public enum DesignableTransformationType
{
    X,
    Y,
    Rotation,
    Height,
    Width,
    ScaleX,
    ScaleY,
    CornerRadius,
    BorderThickness,
    ShadowRadius,
    Alpha,
    Colour,
    BorderColour,
    ShadowColour,
    SceneryBorderColor,
    SceneryBorderRadius,
    SceneryGlow    
}
