/*
 * Looks up translated strings for one Language in .resources data embedded in the executing
 * assembly. The constructor checks once that the resource named by Path is present and sets
 * Initilized from that. When Initilized is false, Get returns null for every key; otherwise it
 * asks a lazily built ResourceManager. GetAsync and GetStream both go through Get, so they share
 * its null results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Enums;
using osu.Framework.Extensions;
using osu.Framework.IO.Stores;
using osu.Framework.Localisation;
using osu.Framework.Logging;

namespace NorlaRix.Game.Localisation
{
    public class LocalisationStore : IUILocalisationStore, ILocalisationStore
    {
        public Language Language { get; }
        public bool Initilized { get; }
        public CultureInfo EffectiveCulture { get; }
        public CultureInfo EffectiveInterfaceCulture { get; }

        private ResourceManager _resourceManager;

        /// <summary>
        /// Resource base name for the language, e.g. "NorlaRix.Game.Localisation.Resources.French"
        /// when the enum value name is French.
        /// </summary>
        public string Path => $"NorlaRix.Game.Localisation.Resources.{Language}";

        /// <summary>
        /// Built on first access and cached in _resourceManager. Language is get-only, so the
        /// cached manager always matches Path.
        /// </summary>
        public ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager != null)
                {
                    return _resourceManager;
                }
                return _resourceManager = new ResourceManager(Path, Assembly.GetExecutingAssembly());
            }
        }

        public LocalisationStore(Language language)
        {
            Language = language;
            // The interface culture is created from the enum value's name. Each Language name must
            // therefore be a culture name that CultureInfo accepts, or the constructor throws.
            EffectiveInterfaceCulture = new CultureInfo(language.ToString());
            EffectiveCulture = CultureInfo.InvariantCulture;

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Compiled resources are embedded as the base name plus ".resources", so that exact
            // manifest name marks a language as present. Without it the store logs an error and
            // stays uninitialised.
            if (assembly is not null && assembly.GetManifestResourceNames().Contains(Path + ".resources"))
            {
                Initilized = true;
                return;
            }
            Logger.Log($"Failed to load localisation for {Language.GetDescription()}. Ressource not present in game.", LoggingTarget.Runtime, LogLevel.Error);
        }

        public void Dispose()
        {
        }

        public string? Get(string name)
        {
            // An uninitialised store yields null so the caller can use its fallback text.
            if (!Initilized)
            {
                return null;
            }
            // GetString returns null for an unknown key, which callers see the same way as the
            // uninitialised case.
            return ResourceManager.GetString(name);
        }

        public Task<string?> GetAsync(string name, CancellationToken cancellationToken = default) => Task.Run(() => (string?)Get(name), cancellationToken);

        /// <summary>
        /// Returns null when Get returns null, i.e. with an unknown key or an uninitialised
        /// store.
        /// </summary>
        public Stream GetStream(string name) => Get(name) is string value ? new MemoryStream(Encoding.UTF8.GetBytes(value)) : null!;

        public IEnumerable<string> GetAvailableResources() => throw new NotImplementedException();
    }
}
