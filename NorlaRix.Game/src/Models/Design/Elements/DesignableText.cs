using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;

namespace NorlaRix.Game.Models.Design.Elements;

/// <summary>
/// A line of text; its Height keyframes set the font size.
/// </summary>
public class DesignableText : DesignableElement
{
    public override DesignableElementType Type => DesignableElementType.Text;

    public string Text { get; set; } = string.Empty;

    public string Font { get; set; } = Fonts.DEFAULT_DESIGNABLE_TEXT_FONT;

    public bool IsItalic { get; set; }

    public bool IsFixedWidth { get; set; }
}
