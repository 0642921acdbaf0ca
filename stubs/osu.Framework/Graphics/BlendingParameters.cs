// A stand-in for osu!framework: how a drawable blends with what is behind it (recorded only; nothing is drawn).
using System;

namespace osu.Framework.Graphics
{
    /// <summary>
    /// Holds only a name, unlike osu!framework's, which carries the blend factors and equations.
    /// </summary>
    public readonly struct BlendingParameters : IEquatable<BlendingParameters>
    {
        private readonly string mode;

        private BlendingParameters(string mode)
        {
            this.mode = mode;
        }

        public static BlendingParameters Inherit => new BlendingParameters(nameof(Inherit));

        public static BlendingParameters Mixture => new BlendingParameters(nameof(Mixture));

        public static BlendingParameters Additive => new BlendingParameters(nameof(Additive));

        public static bool operator ==(BlendingParameters a, BlendingParameters b) => a.Equals(b);

        public static bool operator !=(BlendingParameters a, BlendingParameters b) => !a.Equals(b);

        public bool Equals(BlendingParameters other) => mode == other.mode;

        public override bool Equals(object obj) => obj is BlendingParameters other && Equals(other);

        public override int GetHashCode() => mode?.GetHashCode() ?? 0;

        public override string ToString() => mode ?? "None";
    }
}
