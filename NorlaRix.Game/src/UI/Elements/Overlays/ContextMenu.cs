/*
 * Shows a floating menu that stacks its items vertically, takes input focus once loaded, and
 * removes itself when focus is lost or a close method is called. Close fades out and expires after
 * a delay, while CloseInstant expires at once and clears GameBase.ActiveContextMenu.
 */
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.Contextable;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Overlays;

public partial class ContextMenu : WindowContainer
{
    public override bool AcceptsFocus => true;
    public List<IContextableItem> Items { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    public ContextMenu(List<IContextableItem> items)
    {
        UIColor = GameColors.Tertiary;
        Items = items;
        Width = 300;
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        Close();
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        var height = 0f;

        // Each item is cast to Drawable here, so an item that is not a Drawable throws
        // InvalidCastException. Items stack top to bottom: heights 30 and 40 give Y values of 0
        // and 30 and a total of 70.
        foreach (Drawable drawable in Items)
        {
            AddInternal(drawable);
            drawable.Y = height;
            height += drawable.Height;
        }

        Height = 0;
        Alpha = 0;
        OriginHeight = height;
        _rightTriangle.Width = 150f;
        _leftTriangle.Width = 100f;
        this.FadeIn(300);

        // Shifts the menu left or up when it would run past a 1920 by 1080 area, using the summed
        // item height.
        if (X + Width > 1920)
            X -= 300;

        if (Y + height > 1080)
            Y -= height;
        
        InstantHide();
        Show();
        OnLoadComplete += _ =>
        {
            Schedule(() =>
            {
                GetContainingInputManager().ChangeFocus(this);
            });
        };
    }


    public void Close()
    {
        GetContainingInputManager().ChangeFocus(null);
        Hide();
        this.FadeOut(200);
        // The delayed removal only clears and expires the menu while it is still
        // GameBase.ActiveContextMenu.
        Scheduler.AddDelayed(() =>
        {
            if (GameBase.ActiveContextMenu != this)
                return;
            Clear();
            Expire();
        }, 200);
    }

    public void CloseInstant()
    {
        GetContainingInputManager()?.ChangeFocus(null);
        if (IsDisposed) return;
        Clear();
        Expire();
        GameBase.ActiveContextMenu = null;
    }

    protected override bool OnClick(ClickEvent e)
    {
        return true;
    }
}
