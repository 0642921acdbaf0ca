/*
 * Abstract container for design-board drawables; subclasses supply their DesignableElement,
 * allowed transformation types, and an InvalidateContent refresh.
 */
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using osu.Framework.Graphics.Containers;

namespace NorlaRix.Game.UI.Elements.DesignBoard
{
    public abstract partial class DesignableDrawable : Container
    {
        public abstract DesignableElement Element { get; }
        public abstract DesignableTransformationType[] AvailableActions { get; }

        public abstract void InvalidateContent();
    }
}
