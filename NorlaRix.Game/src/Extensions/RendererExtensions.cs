/*
 * Adds a DrawQuad extension to IRenderer that emits one textured quad as four vertices. It binds
 * the texture, then builds two texture rectangles. One is padded for clamp-to-edge wrapping and
 * passed as every vertex's TextureRect bounds. The other may be inflated, and each corner's sample
 * position is taken from it. Vertices go to a caller-supplied action or else to a quad batch
 * cached per renderer in a ConditionalWeakTable, so a cached batch is released once its renderer
 * is collected.
 */
using NorlaRix.Game.Enums;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Colour;
using osuTK;
using System.Runtime.CompilerServices;

namespace NorlaRix.Game.Extensions;

public static class RendererExtensions
{
    private static readonly ConditionalWeakTable<IRenderer, IVertexBatch<TexturedVertex2D>> defaultQuadBatches = new();
    /// <summary>
    /// originalShape acts as per-corner offsets. With the unit square (top-left 0,0 and
    /// bottom-right 1,1), each corner samples exactly the matching corner of the inflated
    /// rectangle: for example, bottom-left gives (Left + 0, Bottom - (1 - 1)) = (Left, Bottom).
    /// Other values shift the samples by the raw difference from that square.
    /// </summary>
    public static void DrawQuad(this IRenderer renderer, Texture texture, Quad vertexQuad, ColourInfo drawColour, Quad originalShape, RectangleF? textureRect = null, Action<TexturedVertex2D>? vertexAction = null, Vector2? inflationPercentage = null, Vector2? blendRangeOverride = null, RectangleF? textureCoords = null)
    {
        // A disposed texture throws rather than silently drawing nothing.
        if (!texture.Available)
            throw new ObjectDisposedException(texture.ToString(), "Can not draw a quad with a disposed texture.");

        // A failed bind returns before any vertex is emitted.
        if (!renderer.BindTexture(texture))
            return;

        var screenSpaceTexturePosition = texture.GetTextureRect(textureRect);
        // Inflation is a fraction of the textureRect size: 0.1 on a rect 0.5 wide gives 0.05 on X,
        // and without a percentage it is zero.
        var inflationAmount = inflationPercentage is Vector2 inflationValue ? new Vector2(inflationValue.X * screenSpaceTexturePosition.Width, inflationValue.Y * screenSpaceTexturePosition.Height) : Vector2.Zero;

        // On each clamped axis the bounds are inflated by 4 divided by the texture size, for
        // example 4 / 256 = 0.015625 for a 256-wide texture; the sample positions computed below
        // are not padded.
        if ((renderer.CurrentWrapModeS == WrapMode.ClampToEdge) || (renderer.CurrentWrapModeT == WrapMode.ClampToEdge))
        {
            var adjust = Vector2.Zero;
            if (renderer.CurrentWrapModeS == WrapMode.ClampToEdge)
                adjust.X = 4.0f / texture.Width;
            if (renderer.CurrentWrapModeT == WrapMode.ClampToEdge)
                adjust.Y = 4.0f / texture.Height;
            screenSpaceTexturePosition = screenSpaceTexturePosition.Inflate(adjust);
        }

        // textureCoords, when given, replaces textureRect for sample positions only, so the bounds
        // and the inflation size still come from textureRect.
        var actualTexturePosition = texture.GetTextureRect(textureCoords ?? textureRect);
        var inflatedTexturePosition = actualTexturePosition.Inflate(inflationAmount);

        // Unless overridden, the blend range equals the inflation amount.
        var blendRange = blendRangeOverride ?? inflationAmount;

        // With no caller-supplied action, a quad batch kept per renderer is reused.
        vertexAction ??= defaultQuadBatches.GetValue(renderer, r => r.CreateQuadBatch<TexturedVertex2D>(100, 1000)).AddAction;

        vertexAction(new TexturedVertex2D
        {
            Position = vertexQuad.BottomLeft,
            TexturePosition =
                new Vector2(inflatedTexturePosition.Left + originalShape.BottomLeft.X, inflatedTexturePosition.Bottom - (1f - originalShape.BottomLeft.Y)),
            TextureRect =
                new Vector4(screenSpaceTexturePosition.Left, screenSpaceTexturePosition.Top, screenSpaceTexturePosition.Right, screenSpaceTexturePosition.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.BottomLeft.Linear
        });

        vertexAction(new TexturedVertex2D
        {
            Position = vertexQuad.BottomRight,
            TexturePosition =
                new Vector2(inflatedTexturePosition.Right - (1f - originalShape.BottomRight.X), inflatedTexturePosition.Bottom - (1f - originalShape.BottomRight.Y)),
            TextureRect =
                new Vector4(screenSpaceTexturePosition.Left, screenSpaceTexturePosition.Top, screenSpaceTexturePosition.Right, screenSpaceTexturePosition.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.BottomRight.Linear
        });

        vertexAction(new TexturedVertex2D
        {
            Position = vertexQuad.TopRight,
            TexturePosition =
                new Vector2(inflatedTexturePosition.Right - (1f - originalShape.TopRight.X), inflatedTexturePosition.Top - originalShape.TopRight.Y),
            TextureRect =
                new Vector4(screenSpaceTexturePosition.Left, screenSpaceTexturePosition.Top, screenSpaceTexturePosition.Right, screenSpaceTexturePosition.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.TopRight.Linear
        });

        vertexAction(new TexturedVertex2D
        {
            Position = vertexQuad.TopLeft,
            TexturePosition =
                new Vector2(inflatedTexturePosition.Left + originalShape.TopLeft.X, inflatedTexturePosition.Top - originalShape.TopLeft.Y),
            TextureRect =
                new Vector4(screenSpaceTexturePosition.Left, screenSpaceTexturePosition.Top, screenSpaceTexturePosition.Right, screenSpaceTexturePosition.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.TopLeft.Linear
        });
    }
}
