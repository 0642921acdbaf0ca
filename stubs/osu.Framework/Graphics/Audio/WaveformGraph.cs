// A stand-in for osu!framework: a drawable showing a track's waveform, coloured by frequency band (nothing is drawn).
using osu.Framework.Audio.Track;

namespace osu.Framework.Graphics.Audio
{
    public partial class WaveformGraph : Drawable
    {
        private Waveform waveform;

        public Waveform Waveform
        {
            get => waveform;
            set
            {
                if (waveform == value)
                    return;

                waveform = value;
                Invalidate();
            }
        }

        public Colour4 BaseColour { get; set; } = Colour4.White;

        public Colour4 LowColour { get; set; } = Colour4.White;

        public Colour4 MidColour { get; set; } = Colour4.White;

        public Colour4 HighColour { get; set; } = Colour4.White;
    }
}
