// A stand-in for osu!framework: translated strings of one language, by key.
using System.Globalization;
using osu.Framework.IO.Stores;

namespace osu.Framework.Localisation
{
    public interface ILocalisationStore : IResourceStore<string>
    {
        /// <summary>The culture numbers and dates are formatted with.</summary>
        CultureInfo EffectiveCulture { get; }
    }
}
