using NorlaRix.Game.Enums.Design;

namespace NorlaRix.Game.Models.Design.Elements;

/// <summary>
/// A plain filled rectangle.
/// </summary>
public class DesignableBox : DesignableElement
{
    public override DesignableElementType Type => DesignableElementType.Box;
}
