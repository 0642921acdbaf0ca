// A stand-in for osu!framework: the framework's settings, in framework.ini of the host's storage.
using osu.Framework.Input;
using osu.Framework.Platform;

namespace osu.Framework.Configuration
{
    public class FrameworkConfigManager : IniConfigManager<FrameworkSetting>
    {
        protected override string Filename => "framework.ini";

        public FrameworkConfigManager(Storage storage)
            : base(storage)
        {
        }

        /// <summary>
        /// Declares far fewer settings than osu!framework's own FrameworkConfigManager.
        /// </summary>
        protected override void InitialiseDefaults()
        {
            SetDefault(FrameworkSetting.VolumeUniversal, 1.0, 0, 1);
            SetDefault(FrameworkSetting.VolumeEffect, 1.0, 0, 1);
            SetDefault(FrameworkSetting.Locale, string.Empty);
            SetDefault(FrameworkSetting.WindowMode, WindowMode.Windowed);
            SetDefault(FrameworkSetting.Renderer, RendererType.Automatic);
            SetDefault(FrameworkSetting.ConfineMouseMode, ConfineMouseMode.Fullscreen);
            SetDefault(FrameworkSetting.FrameSync, FrameSync.Limit2x);
        }
    }
}
