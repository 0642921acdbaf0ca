// A stand-in for osu!framework: the localisation stores by language, and the one the locale setting chooses.
using System;
using System.Collections.Generic;
using osu.Framework.Bindables;
using osu.Framework.Configuration;

namespace osu.Framework.Localisation
{
    public class LocalisationManager
    {
        /// <summary>The manager text is made with (the last one created; one game runs at a time).</summary>
        internal static LocalisationManager Current { get; private set; }

        private readonly Dictionary<string, ILocalisationStore> stores = new Dictionary<string, ILocalisationStore>(StringComparer.OrdinalIgnoreCase);
        private readonly Bindable<string> locale;
        private readonly Bindable<LocalisationParameters> currentParameters = new Bindable<LocalisationParameters>(new LocalisationParameters(null));

        public LocalisationManager(FrameworkConfigManager config)
        {
            locale = config.GetBindable<string>(FrameworkSetting.Locale).GetBoundCopy();
            locale.ValueChanged += _ => updateStore();

            Current = this;
        }

        /// <summary>The store of the language named by the locale setting (its Store is null when none is).</summary>
        public IBindable<LocalisationParameters> CurrentParameters => currentParameters;

        /// <summary>Adds the store of a language; it is used while the locale setting names that language.</summary>
        public void AddLanguage(string language, ILocalisationStore store)
        {
            lock (stores)
                stores[language] = store;

            updateStore();
        }

        private void updateStore()
        {
            ILocalisationStore store;

            lock (stores)
                stores.TryGetValue(locale.Value ?? string.Empty, out store);

            if (currentParameters.Value?.Store != store)
                currentParameters.Value = new LocalisationParameters(store);
        }
    }
}
