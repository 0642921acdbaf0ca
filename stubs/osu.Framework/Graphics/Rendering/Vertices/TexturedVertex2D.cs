// A stand-in for osu!framework: one vertex of a textured 2D quad.
using osuTK;

namespace osu.Framework.Graphics.Rendering.Vertices
{
    public struct TexturedVertex2D
    {
        public Vector2 Position;
        public Colour4 Colour;
        public Vector2 TexturePosition;
        public Vector4 TextureRect;
        public Vector2 BlendRange;

        public TexturedVertex2D(IRenderer renderer)
        {
            this = default;
        }
    }
}
