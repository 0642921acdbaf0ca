using osu.Framework.Graphics.UserInterface;

namespace NorlaRix.Game.UI.Elements.Shared;

/// <summary>
/// The hex code part of the game's colour picker (DeltaColourPicker); it keeps the framework's
/// look.
/// </summary>
public partial class DeltaHexColourPicker : HexColourPicker
{
}
