/*
 * Serves each localisation key back as its own last dot-separated segment under the invariant
 * culture, so the interface shows readable key names in place of translated text. GetAsync and
 * GetStream both go through Get.
 */
using System;
using osu.Framework.Localisation;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.IO.Stores;

namespace NorlaRix.Game.Localisation
{
    public class DebugLocalisationStore : IUILocalisationStore, ILocalisationStore
    {
        public CultureInfo EffectiveCulture { get; }
        public CultureInfo EffectiveInterfaceCulture { get; }

        public DebugLocalisationStore()
        {
            EffectiveCulture = CultureInfo.InvariantCulture;
            EffectiveInterfaceCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Splits on '.' and keeps the last piece: "menu.play.Title" gives "Title". A key without
        /// dots comes back whole, and a null key throws.
        /// </summary>
        public string Get(string name) => name.Split('.').Last();

        public Task<string?> GetAsync(string name, CancellationToken cancellationToken = default) => Task.Run(() => (string?)Get(name), cancellationToken);

        /// <summary>
        /// The stream holds the UTF-8 bytes of the Get result.
        /// </summary>
        public Stream? GetStream(string name) => new MemoryStream(Encoding.UTF8.GetBytes(Get(name)));

        public IEnumerable<string> GetAvailableResources() => throw new NotImplementedException();
    }
}
