/*
 * Colour picker with masked, rounded corners that builds DeltaHSVColourPicker and
 * DeltaHexColourPicker in place of the default sub-pickers.
 */
using osu.Framework.Graphics.UserInterface;

namespace NorlaRix.Game.UI.Elements.Shared;

public partial class DeltaColourPicker : ColourPicker
{
    public DeltaColourPicker()
    {
        Masking = true;
        CornerRadius = 10;
    }

    protected override HSVColourPicker CreateHSVColourPicker()
        => new DeltaHSVColourPicker();

    protected override HexColourPicker CreateHexColourPicker()
        => new DeltaHexColourPicker();
}
