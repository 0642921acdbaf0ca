// A stand-in for osu!framework: what every drawable offers through an interface.
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Transforms;
using osuTK;

namespace osu.Framework.Graphics
{
    public interface IDrawable : ITransformable
    {
        Vector2 DrawSize { get; }

        Quad ScreenSpaceDrawQuad { get; }

        CompositeDrawable Parent { get; }

        bool IsPresent { get; }
    }
}
