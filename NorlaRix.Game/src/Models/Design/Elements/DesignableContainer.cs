using System.Collections.Generic;
using NorlaRix.Game.Enums.Design;

namespace NorlaRix.Game.Models.Design.Elements;

/// <summary>
/// A group of elements moved and faded together; the children's times and keyframes are their
/// own.
/// </summary>
public class DesignableContainer : DesignableElement
{
    public override DesignableElementType Type => DesignableElementType.Container;

    public List<DesignableElement> Children { get; set; } = [];
}
