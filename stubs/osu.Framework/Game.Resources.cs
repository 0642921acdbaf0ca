// A stand-in for osu!framework: the game's framework services (storage, settings, resources, textures, fonts, audio, localisation, clipboard).
using System.IO;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Configuration;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Shaders;
using osu.Framework.Graphics.Textures;
using osu.Framework.IO.Stores;
using osu.Framework.Localisation;
using osu.Framework.Platform;

namespace osu.Framework
{
    public abstract partial class Game
    {
        /// <summary>
        /// The game's files, from the stores the game adds. Textures are looked up in it under
        /// "Textures/", samples under "Samples/" and tracks under "Tracks/" (then by the name as given).
        /// </summary>
        public ResourceStore<byte[]> Resources { get; private set; }

        public TextureStore Textures { get; private set; }

        public FontStore Fonts { get; private set; }

        public AudioManager Audio { get; private set; }

        public LocalisationManager Localisation { get; private set; }

        partial void InitialiseFrameworkServices(DependencyContainer dependencies)
        {
            var config = new FrameworkConfigManager(Host.Storage);
            dependencies.Cache(config);
            dependencies.CacheAs(Host.Storage);

            Resources = new ResourceStore<byte[]>();
            dependencies.CacheAs(Resources);

            Textures = new TextureStore(Host.Renderer, Host.CreateTextureLoaderStore(new NamespacedResourceStore<byte[]>(Resources, "Textures")));
            dependencies.Cache(Textures);

            Fonts = new FontStore(Host.Renderer);
            dependencies.Cache(Fonts);

            Audio = new AudioManager(new NamespacedResourceStore<byte[]>(Resources, "Tracks"), new NamespacedResourceStore<byte[]>(Resources, "Samples"), Host.Clock);
            Audio.Volume.BindTo(config.GetBindable<double>(FrameworkSetting.VolumeUniversal));
            Audio.VolumeSample.BindTo(config.GetBindable<double>(FrameworkSetting.VolumeEffect));
            dependencies.Cache(Audio);

            Localisation = CreateLocalisationManager(config);
            dependencies.Cache(Localisation);

            dependencies.Cache(Host.Clipboard);
            dependencies.CacheAs(Host.Renderer);
            dependencies.Cache(new ShaderManager());
        }

        /// <summary>Creates the localisation manager, which follows the locale setting.</summary>
        protected virtual LocalisationManager CreateLocalisationManager(FrameworkConfigManager frameworkConfig) => new LocalisationManager(frameworkConfig);

        /// <summary>Adds a font (by its asset path, e.g. "Fonts/Varela/Varela") to a font store (the game's Fonts when null). Fonts have no glyphs here.</summary>
        public void AddFont(ResourceStore<byte[]> store, string assetName, FontStore target = null)
            => (target ?? Fonts).AddFont(Path.GetFileName(assetName));
    }
}
