// A stand-in for osu!framework: text that depends on the current language.
namespace osu.Framework.Localisation
{
    internal interface ILocalisableStringData
    {
        /// <summary>The text, made with the given store (null: no store, fallback text).</summary>
        string GetLocalised(ILocalisationStore store);
    }
}
