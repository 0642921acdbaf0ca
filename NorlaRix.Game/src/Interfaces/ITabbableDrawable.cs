/*
 * A drawable that names the next drawable to move to by tabbing.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Transforms;

namespace NorlaRix.Game.Interfaces;

public interface ITabbableDrawable : IDrawable, ITransformable
{
    ITabbableDrawable NextTab { get; }
}
