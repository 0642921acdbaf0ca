using NorlaRix.Game.Enums.Design;

namespace NorlaRix.Game.Models.Design.Elements;

/// <summary>
/// An image; SpritePath is relative to the set's "design" folder.
/// </summary>
public class DesignableSprite : DesignableElement
{
    public override DesignableElementType Type => DesignableElementType.Sprite;

    public string SpritePath { get; set; } = string.Empty;
}
