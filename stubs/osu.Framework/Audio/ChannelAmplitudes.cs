// A stand-in for osu!framework: the loudness of audio at one moment (nothing plays here, so it is silence).
using System;

namespace osu.Framework.Audio
{
    public readonly struct ChannelAmplitudes
    {
        public ChannelAmplitudes(float leftChannel, float rightChannel, ReadOnlyMemory<float> frequencyAmplitudes)
        {
            LeftChannel = leftChannel;
            RightChannel = rightChannel;
            FrequencyAmplitudes = frequencyAmplitudes;
        }

        public float LeftChannel { get; }

        public float RightChannel { get; }

        /// <summary>The loudness of each frequency band, lowest first.</summary>
        public ReadOnlyMemory<float> FrequencyAmplitudes { get; }

        public static ChannelAmplitudes Empty => new ChannelAmplitudes(0, 0, ReadOnlyMemory<float>.Empty);
    }
}
