// A stand-in for osu!framework: looks names up under a folder of another store.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace osu.Framework.IO.Stores
{
    /// <summary>
    /// Looks "name" up as "folder/name" in the source store, and then as given, so that
    /// the source's URLs and full paths (OnlineStore, storage) are still reached.
    /// </summary>
    internal class NamespacedResourceStore<T> : IResourceStore<T>
        where T : class
    {
        private readonly IResourceStore<T> source;
        private readonly string folder;

        public NamespacedResourceStore(IResourceStore<T> source, string folder)
        {
            this.source = source;
            this.folder = folder;
        }

        public T Get(string name) => source.Get($"{folder}/{name}") ?? source.Get(name);

        public async Task<T> GetAsync(string name, CancellationToken cancellationToken = default)
            => await source.GetAsync($"{folder}/{name}", cancellationToken).ConfigureAwait(false)
               ?? await source.GetAsync(name, cancellationToken).ConfigureAwait(false);

        public Stream GetStream(string name) => source.GetStream($"{folder}/{name}") ?? source.GetStream(name);

        public IEnumerable<string> GetAvailableResources()
            => source.GetAvailableResources().Where(n => n.StartsWith(folder + "/")).Select(n => n.Substring(folder.Length + 1));

        public void Dispose()
        {
        }
    }
}
