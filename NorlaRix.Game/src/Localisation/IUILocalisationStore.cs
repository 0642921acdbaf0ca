/*
 * A localisation store that also reports the culture the interface uses.
 */
using System.Globalization;
using osu.Framework.IO.Stores;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation;

internal interface IUILocalisationStore : ILocalisationStore
{
    CultureInfo EffectiveInterfaceCulture { get; }
}
