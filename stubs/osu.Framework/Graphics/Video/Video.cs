// A stand-in for osu!framework: a video read from a stream (no decoder here: it only keeps its playback position; nothing is drawn).
using System.IO;
using osu.Framework.Graphics.Containers;

namespace osu.Framework.Graphics.Video
{
    public partial class Video : CompositeDrawable
    {
        private readonly Stream stream;

        /// <summary>The position in the video, in milliseconds.</summary>
        public double PlaybackPosition { get; set; }

        public Video(Stream stream)
        {
            this.stream = stream;
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            stream?.Dispose();
        }
    }
}
