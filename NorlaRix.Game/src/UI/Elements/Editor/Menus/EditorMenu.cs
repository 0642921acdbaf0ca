/*
 * Base for editor menus: each spans the full width at a fixed 840 height, centred and shifted 20
 * down, and starts hidden at Alpha 0.
 */
using System;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Editor.Menus;

public abstract class EditorMenu : Container
{
    public EditorMenu()
    {
        RelativeSizeAxes = Axes.X;
        Height = 840f;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Y = 20;
        Alpha = 0;
    }

    public abstract void OnScrollBehaviour(float scroll);

    public abstract void RefreshMapFromSource();

    public event Action? ChangeTrigger;

    protected void TriggerChange()
    {
        // The null-conditional call means raising this with no subscribers does nothing.
        ChangeTrigger?.Invoke();
    }

    public void OnKeyDownBehaviour(KeyDownEvent e)
    {
        OnKeyDown(e);
    }
}
