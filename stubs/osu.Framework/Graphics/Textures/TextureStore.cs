// A stand-in for osu!framework: textures by name, from its own loader and then from the stores added to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.Graphics.Rendering;
using osu.Framework.IO.Stores;

namespace osu.Framework.Graphics.Textures
{
    public class TextureStore
    {
        private readonly IResourceStore<TextureUpload> uploadStore;
        private readonly List<TextureStore> nestedStores = new List<TextureStore>();
        private readonly ConcurrentDictionary<string, Texture> textureCache = new ConcurrentDictionary<string, Texture>();

        protected readonly IRenderer Renderer;

        public TextureStore(IRenderer renderer, IResourceStore<TextureUpload> store = null)
        {
            Renderer = renderer;
            uploadStore = store;
        }

        /// <summary>A store searched, in the order added, for names this store's own loader does not have.</summary>
        public virtual void AddStore(TextureStore store)
        {
            lock (nestedStores)
                nestedStores.Add(store);
        }

        /// <summary>The texture of that name, or null when no store has an image of that name.</summary>
        public virtual Texture Get(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (textureCache.TryGetValue(name, out Texture cached) && cached.Available)
                return cached;

            TextureUpload upload = uploadStore?.Get(name);
            // A texture made here keeps the upload's pixel size, while the framework's
            // TextureStore divides that size by its scale adjustment (2 unless set), so a sprite
            // sized from these textures comes out twice as large here.
            if (upload != null)
                return textureCache[name] = new Texture(upload, name);

            foreach (var store in currentNestedStores())
            {
                Texture texture = store.Get(name);
                if (texture != null)
                    return texture;
            }

            return null;
        }

        public virtual async Task<Texture> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (textureCache.TryGetValue(name, out Texture cached) && cached.Available)
                return cached;

            if (uploadStore != null)
            {
                TextureUpload upload = await uploadStore.GetAsync(name, cancellationToken).ConfigureAwait(false);
                if (upload != null)
                    return textureCache[name] = new Texture(upload, name);
            }

            foreach (var store in currentNestedStores())
            {
                Texture texture = await store.GetAsync(name, cancellationToken).ConfigureAwait(false);
                if (texture != null)
                    return texture;
            }

            return null;
        }

        private TextureStore[] currentNestedStores()
        {
            lock (nestedStores)
                return nestedStores.ToArray();
        }
    }
}
