// A stand-in for osu!framework: a short sound; playing it makes no sound here.
using osu.Framework.Bindables;

namespace osu.Framework.Audio.Sample
{
    public class Sample
    {
        public BindableDouble Volume { get; } = new BindableDouble(1) { MinValue = 0, MaxValue = 1 };

        public BindableDouble Frequency { get; } = new BindableDouble(1);

        /// <summary>Plays nothing (there is no audio device).</summary>
        public void Play()
        {
        }
    }
}
