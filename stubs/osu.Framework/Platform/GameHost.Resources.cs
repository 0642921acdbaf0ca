// A stand-in for osu!framework: the host's storage, clipboard and texture loading.
using System;
using System.IO;
using osu.Framework.Graphics.Textures;
using osu.Framework.IO.Stores;

namespace osu.Framework.Platform
{
    public abstract partial class GameHost
    {
        private Storage storage;

        /// <summary>
        /// The host's own files (the framework's settings): beside the executable for a portable
        /// installation, else in a folder named after the game in the user's application data.
        /// </summary>
        public Storage Storage => storage ??= new NativeStorage(Options.PortableInstallation
            ? AppContext.BaseDirectory
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Name), this);

        /// <summary>The clipboard, held here in memory.</summary>
        internal Clipboard Clipboard { get; } = new Clipboard();

        /// <summary>Images (with their sizes) from the files of a store.</summary>
        public IResourceStore<TextureUpload> CreateTextureLoaderStore(IResourceStore<byte[]> underlyingStore) => new TextureLoaderStore(underlyingStore);
    }
}
