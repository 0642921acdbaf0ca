// A stand-in for osu!framework: a texture store for large images (with nothing uploaded, the same as TextureStore).
using osu.Framework.Graphics.Rendering;
using osu.Framework.IO.Stores;

namespace osu.Framework.Graphics.Textures
{
    public class LargeTextureStore : TextureStore
    {
        public LargeTextureStore(IRenderer renderer, IResourceStore<TextureUpload> store = null)
            : base(renderer, store)
        {
        }
    }
}
