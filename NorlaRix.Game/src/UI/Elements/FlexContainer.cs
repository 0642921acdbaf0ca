/*
 * Container that exposes its input handlers as public events, so owners can attach behaviour
 * without subclassing. It also carries tooltip data and a NextTab link for IHasTooltip and
 * ITabbableDrawable. Handlers that return bool report the event as handled only while someone
 * subscribes, so unsubscribed events go on to drawables beneath.
 */
using System;
using NorlaRix.Game.Interfaces;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements;

public partial class FlexContainer() : FlexContainer<Drawable>;

public partial class FlexContainer<T> : Container<T>, IHasTooltip, ITabbableDrawable where T: Drawable
{
    public           Func<Drawable?>?         GetTooltipTask      { get; set; }
    public           Drawable?                CustomTooltipDrawable { get; set; }
    public           LocalisableString?       TooltipText         { get; set; }
    public           LocalisableString?       TooltipDesc         { get; set; }
    /// <summary>
    /// GetTooltipTask wins when set and is called on every read; otherwise the stored drawable is
    /// returned.
    /// </summary>
    public           Drawable?                CustomTooltip       => GetTooltipTask is not null ? GetTooltipTask() : CustomTooltipDrawable;
    public           ITabbableDrawable?       NextTab             { get; set; }
    
    public event Action<ClickEvent>? OnClickEvent;
    public event Action<MouseDownEvent>? OnRightClickEvent;
    public event Action<MouseDownEvent>? OnMiddleClickEvent;
    public event Action<DoubleClickEvent>? OnDoubleClickEvent;
    

    protected override bool OnDoubleClick(DoubleClickEvent e)
    {
        OnDoubleClickEvent?.Invoke(e);
        return OnDoubleClickEvent is not null;
    }
    

    public event Action<HoverEvent>? OnHoverEvent;
    
    protected override bool OnHover(HoverEvent e)
    {
        OnHoverEvent?.Invoke(e);
        return OnHoverEvent is not null;
    }


    public event Action<HoverLostEvent>? OnHoverLostEvent;
    
    /// <summary>
    /// Hover-lost, drag and drag-end return nothing, so subscribing to them does not change event
    /// handling.
    /// </summary>
    protected override void OnHoverLost(HoverLostEvent e)
    {
        OnHoverLostEvent?.Invoke(e);
    }
    
    protected override bool OnClick(ClickEvent e)
    {
        OnClickEvent?.Invoke(e);
        return OnClickEvent is not null;
    }
    
    public event Action<DragEvent>? OnDragEvent;
    
    protected override void OnDrag(DragEvent e)
    {
        OnDragEvent?.Invoke(e);
    }
    
    public event Action<DragEndEvent>? OnDragEndEvent;
    
    protected override void OnDragEnd(DragEndEvent e)
    {
        OnDragEndEvent?.Invoke(e);
    }
    
    public event Action<DragStartEvent>? OnDragStartEvent;
    
    /// <summary>
    /// The framework delivers OnDrag and OnDragEnd only to a drawable that handled drag start, so
    /// OnDragEvent and OnDragEndEvent fire only while OnDragStartEvent has a subscriber.
    /// </summary>
    protected override bool OnDragStart(DragStartEvent e)
    {
        OnDragStartEvent?.Invoke(e);
        return OnDragStartEvent is not null;
    }

    public event Action<ScrollEvent>? OnScrollEvent;
    
    protected override bool OnScroll(ScrollEvent e)
    {
        OnScrollEvent?.Invoke(e);
        return OnScrollEvent is not null;
    }

    /// <summary>
    /// The base handler runs first. Left and other buttons return its result, while middle and
    /// right return whether their event has subscribers, whatever base returned.
    /// </summary>
    protected override bool OnMouseDown(MouseDownEvent e)
    {
        var a = base.OnMouseDown(e);

        switch (e.Button)
        {
            case MouseButton.Middle:
                OnMiddleClickEvent?.Invoke(e);
                return OnMiddleClickEvent is not null;
            
            case MouseButton.Right:
                OnRightClickEvent?.Invoke(e);
                return OnRightClickEvent is not null;
        }
        return a;
    }
}
