/*
 * A transformable drawable that exposes a long creation time, for notification ordering.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Transforms;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;

public interface ITimedDrawable : IDrawable, ITransformable
{
    long CreationTime { get; }
}
