// A stand-in for osu!framework: a container drawn through an off-screen buffer, which can blur it (nothing is drawn; the blur is kept as a value).
using osu.Framework.Graphics.Transforms;
using osuTK;

namespace osu.Framework.Graphics.Containers
{
    public partial class BufferedContainer : Container
    {
        /// <summary>The blur strength on each axis (0 is no blur).</summary>
        public Vector2 BlurSigma { get; set; }

        /// <summary>How the buffered picture blends with what is behind it.</summary>
        public BlendingParameters EffectBlending { get; set; }
    }

}

namespace osu.Framework.Graphics
{
    using osu.Framework.Graphics.Containers;

    public static class BufferedContainerExtensions
    {
        /// <summary>Changes BlurSigma to the value over the duration.</summary>
        public static TransformSequence<T> BlurTo<T>(this T container, Vector2 newBlurSigma, double duration = 0, Easing easing = Easing.None)
            where T : BufferedContainer
            => container.TransformTo(nameof(BufferedContainer.BlurSigma), newBlurSigma, duration, easing);
    }
}
