using System;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;

namespace NorlaRix.Game.Utils;

/// <summary>
/// Shorthands over osu!framework types.
/// </summary>
public static class FrameworkExtensions
{
    /// <summary>
    /// A new bindable of the same kind (a BindableDouble for a BindableDouble) bound to this one: it
    /// follows the source's value, and its own ValueChanged handlers can be dropped with it
    /// without touching the source.
    /// </summary>
    public static TBindable CreateLooseBound<TBindable>(this TBindable bindable)
        where TBindable : IBindable
        => (TBindable)bindable.GetBoundCopy();

    /// <summary>
    /// Runs the action on the container, then returns it, so children can be added inside an
    /// expression.
    /// </summary>
    public static TContainer Apply<TContainer>(this TContainer container, Action<TContainer> action)
        where TContainer : Container
    {
        action(container);
        return container;
    }
}
