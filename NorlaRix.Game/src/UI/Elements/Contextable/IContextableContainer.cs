/*
 * Marks a container that exposes a settable list of context items.
 */
using osu.Framework.Graphics;

namespace NorlaRix.Game.UI.Elements.Contextable;

public interface IContextableContainer
{
    public List<IContextableItem> ContextableItems { get; set; }
}
