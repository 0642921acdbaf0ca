/*
 * Context menu item contract: a container with display text, an enabled flag and a click event.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;

namespace NorlaRix.Game.UI.Elements.Contextable;

public interface IContextableItem : IContainer
{
    public string Text { get; set; }
    public bool Enabled { get; set; }
    public event Action OnClickEvent;
}
