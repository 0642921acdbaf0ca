// A stand-in for osu!framework: how far a drawable has come in its load.
namespace osu.Framework.Graphics
{
    public enum LoadState
    {
        /// <summary>Not loaded, and no load has started.</summary>
        NotLoaded,

        /// <summary>Dependencies are being injected and loaders run.</summary>
        Loading,

        /// <summary>Loaded; LoadComplete runs on the next update.</summary>
        Ready,

        /// <summary>Loaded, and LoadComplete has run.</summary>
        Loaded,
    }
}
