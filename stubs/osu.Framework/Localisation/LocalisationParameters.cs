// A stand-in for osu!framework: what localised text is currently made from.
namespace osu.Framework.Localisation
{
    public class LocalisationParameters
    {
        public LocalisationParameters(ILocalisationStore store)
        {
            Store = store;
        }

        /// <summary>The store of the current language, or null when no store matches the locale (fallback text is shown).</summary>
        public ILocalisationStore Store { get; }
    }
}
