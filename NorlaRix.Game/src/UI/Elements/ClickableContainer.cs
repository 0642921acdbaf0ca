/*
 * Container that fades to 80% opacity over 300 ms while hovered, fades back when the hover ends,
 * and runs OnClickEvent when clicked.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;
using NorlaRix.Game.Interfaces;

namespace NorlaRix.Game.UI.Elements;

public partial class ClickableContainer : Container, ITabbableDrawable
{
    public Action? OnClickEvent { get; set; }

    public ITabbableDrawable NextTab { get; set; }

    protected override bool OnHover(HoverEvent e)
    {
        this.FadeTo(0.8f, 300);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        this.FadeTo(1f, 300);
    }

    protected override bool OnClick(osu.Framework.Input.Events.ClickEvent e)
    {
        // Returns true even with no handler set, so every click counts as handled here.
        OnClickEvent?.Invoke();
        return true;
    }
}
