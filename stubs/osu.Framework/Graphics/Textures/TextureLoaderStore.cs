// A stand-in for osu!framework: turns the bytes of a store into images with their sizes.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.IO.Stores;

namespace osu.Framework.Graphics.Textures
{
    internal class TextureLoaderStore : IResourceStore<TextureUpload>
    {
        private readonly IResourceStore<byte[]> store;

        public TextureLoaderStore(IResourceStore<byte[]> store)
        {
            this.store = store;
        }

        public TextureUpload Get(string name) => TextureUpload.FromBytes(store.Get(name));

        public async Task<TextureUpload> GetAsync(string name, CancellationToken cancellationToken = default)
            => TextureUpload.FromBytes(await store.GetAsync(name, cancellationToken).ConfigureAwait(false));

        public Stream GetStream(string name) => store.GetStream(name);

        public IEnumerable<string> GetAvailableResources() => store.GetAvailableResources();

        public void Dispose() => store.Dispose();
    }
}
