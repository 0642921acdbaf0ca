// A stand-in for osu!framework: the audio data a waveform graph is made from (nothing is decoded here).
using System;
using System.IO;

namespace osu.Framework.Audio.Track
{
    public class Waveform : IDisposable
    {
        private Stream data;

        /// <summary>Takes the stream and closes it when disposed.</summary>
        public Waveform(Stream data)
        {
            this.data = data;
        }

        public void Dispose()
        {
            data?.Dispose();
            data = null;
            GC.SuppressFinalize(this);
        }
    }
}
