/*
 * A container that exposes a settable list of context menu items.
 */
using System.Collections.Generic;

namespace NorlaRix.Game.Interfaces.Contextable;

public interface IContextableContainer
{
    List<IContextableItem> ContextableItems { get; set; }
}
