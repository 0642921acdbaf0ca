/*
 * A container that dims to 80% opacity while hovered, fades back to full opacity when the pointer
 * leaves, and hands clicks to the OnClickEvent callback. NextTab links it into a tab-order chain
 * of ITabbableDrawable elements.
 */
using System;
using NorlaRix.Game.Interfaces;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osuTK.Graphics;
using osu.Framework.Graphics;
namespace NorlaRix.Game.UI.Elements;

public partial class ddClickableContainer : Container, ITabbableDrawable
{
    public Action OnClickEvent;

    public ddClickableContainer()
    {
    }

    protected override bool OnHover(HoverEvent e)
    {
        this.FadeTo(0.8f, 300, Easing.None);
        // Returning true marks the hover as handled.
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        this.FadeTo(1, 300, Easing.None);
    }

    protected override bool OnClick(ClickEvent e)
    {
        OnClickEvent.Invoke();
        return true;
    }

    public ITabbableDrawable NextTab { get; set; }
}
