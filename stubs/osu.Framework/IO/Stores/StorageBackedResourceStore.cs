// A stand-in for osu!framework: the files of a storage as a resource store.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.Platform;

namespace osu.Framework.IO.Stores
{
    public class StorageBackedResourceStore : IResourceStore<byte[]>
    {
        private readonly Storage storage;

        public StorageBackedResourceStore(Storage storage)
        {
            this.storage = storage;
        }

        public byte[] Get(string name)
        {
            using (Stream stream = GetStream(name))
            {
                if (stream == null)
                    return null;

                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public async Task<byte[]> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            using (Stream stream = GetStream(name))
            {
                if (stream == null)
                    return null;

                var memory = new MemoryStream();
                await stream.CopyToAsync(memory, cancellationToken).ConfigureAwait(false);
                return memory.ToArray();
            }
        }

        public Stream GetStream(string name)
        {
            if (string.IsNullOrEmpty(name) || !storage.Exists(name))
                return null;

            return storage.GetStream(name, FileAccess.Read, FileMode.Open);
        }

        public IEnumerable<string> GetAvailableResources() => storage.GetFiles(string.Empty);

        public void Dispose()
        {
        }
    }
}
