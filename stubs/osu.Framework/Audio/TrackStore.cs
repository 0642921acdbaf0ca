// A stand-in for osu!framework: tracks read from a resource store.
using System;
using System.Buffers.Binary;
using osu.Framework.IO.Stores;
using osu.Framework.Timing;

namespace osu.Framework.Audio
{
    internal class TrackStore : ITrackStore
    {
        /// <summary>
        /// The length given to a track whose file is not a WAV: only WAV headers are read here
        /// (no decoder), so MP3, OGG and other formats all get this fixed length (five minutes).
        /// </summary>
        public const double DEFAULT_LENGTH = 300_000;

        private readonly IResourceStore<byte[]> store;
        private readonly IClock timeSource;

        public TrackStore(IResourceStore<byte[]> store, IClock timeSource)
        {
            this.store = store;
            this.timeSource = timeSource;
        }

        public Track.Track Get(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            byte[] data = store.Get(name);
            if (data == null)
                return null;

            return new Track.Track(wavLength(data) ?? DEFAULT_LENGTH, timeSource);
        }

        /// <summary>The length in milliseconds of a RIFF/WAVE file: its data size over its byte rate.</summary>
        private static double? wavLength(ReadOnlySpan<byte> d)
        {
            if (d.Length < 12 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W' || d[9] != 'A' || d[10] != 'V' || d[11] != 'E')
                return null;

            uint byteRate = 0;
            long pos = 12;

            while (pos + 8 <= d.Length)
            {
                ReadOnlySpan<byte> id = d.Slice((int)pos, 4);
                long size = BinaryPrimitives.ReadUInt32LittleEndian(d.Slice((int)pos + 4));

                // "fmt ": format, channels, sample rate, byte rate, ...
                if (id.SequenceEqual("fmt "u8) && pos + 20 <= d.Length)
                    byteRate = BinaryPrimitives.ReadUInt32LittleEndian(d.Slice((int)pos + 16));
                else if (id.SequenceEqual("data"u8))
                    return byteRate == 0 ? null : Math.Min(size, d.Length - pos - 8) * 1000.0 / byteRate;

                // chunks are padded to an even size
                pos += 8 + size + (size & 1);
            }

            return null;
        }
    }
}
