/*
 * A drawable, transformable element that records its creation time as a long.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Transforms;

namespace NorlaRix.Game.UI.Elements;

public interface ITimedDrawable : IDrawable, ITransformable
{
    long CreationTime { get; }
}
