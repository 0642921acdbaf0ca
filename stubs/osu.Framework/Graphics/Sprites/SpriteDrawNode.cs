// A stand-in for osu!framework: the draw node of a sprite (inert: Draw only hands over to Blit, and nothing calls Draw).
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace osu.Framework.Graphics.Sprites
{
    public class SpriteDrawNode : DrawNode
    {
        protected new Sprite Source => (Sprite)base.Source;

        protected Texture Texture { get; private set; }

        /// <summary>The sprite's rectangle in its local space.</summary>
        protected RectangleF DrawRectangle { get; private set; }

        /// <summary>The part of the texture shown.</summary>
        protected RectangleF TextureCoords { get; private set; }

        /// <summary>How far the drawn quad is grown beyond the rectangle on each axis.</summary>
        protected Vector2 InflationAmount { get; private set; }

        public SpriteDrawNode(Sprite source)
            : base(source)
        {
        }

        public override void ApplyState()
        {
            base.ApplyState();

            Texture = Source.Texture;
            DrawRectangle = Source.DrawRectangle;
            TextureCoords = Texture?.GetTextureRect() ?? default;
            InflationAmount = Vector2.Zero;
        }

        protected override void Draw(IRenderer renderer)
        {
            base.Draw(renderer);

            if (Texture?.Available == true)
                Blit(renderer);
        }

        /// <summary>Draws the sprite's quad.</summary>
        protected virtual void Blit(IRenderer renderer)
        {
            renderer.DrawQuad(Texture, Source.ScreenSpaceDrawQuad, DrawColourInfo.Colour, TextureCoords);
        }

        /// <summary>Draws the part of the sprite known to be opaque.</summary>
        protected virtual void BlitOpaqueInterior(IRenderer renderer)
        {
        }
    }
}
