// A stand-in for osu!framework: the settings of the framework itself.
namespace osu.Framework.Configuration
{
    public enum FrameworkSetting
    {
        /// <summary>The overall volume, 0..1.</summary>
        VolumeUniversal,

        /// <summary>The volume of samples, 0..1.</summary>
        VolumeEffect,

        /// <summary>The name of the language whose localisation store is used (empty: none, the fallback text).</summary>
        Locale,

        WindowMode,

        Renderer,

        ConfineMouseMode,

        FrameSync,
    }
}
