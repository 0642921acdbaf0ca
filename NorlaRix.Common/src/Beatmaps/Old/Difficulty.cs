using NorlaRix.Common.Beatmaps.Old.Parsers;

namespace NorlaRix.Common.Beatmaps.Old
{
    /// <summary>
    /// Header section for play tuning values; fresh objects start with every value at zero.
    /// </summary>
    public class Difficulty
    {
        /// <summary>
        /// Speed Multiplier
        /// </summary>
        [BeatmapProperty("Speed")]
        public float Speed { get; private set; }

        /// <summary>
        /// Pass Threshold Percentage
        /// </summary>
        [BeatmapProperty("Health")]
        public float Health { get; private set; }

        /// <summary>
        /// Sensivity when sliding the track with the mouse
        /// </summary>
        [BeatmapProperty("Sensivity")]
        public float Sensivity { get; private set; }

        /// <summary>
        /// Creates a new <see cref="Difficulty"/> object with all properties set to their default values
        /// </summary>
        /// <returns></returns>
        public static Difficulty GetNew()
        {
            return new Difficulty()
            {
                Speed = 0.0f,
                Health = 0.0f,
                Sensivity = 0.0f
            };
        }

        /// <summary>
        /// Replaces all three values together; no range check is applied.
        /// </summary>
        public void Update(float speed, float health, float sensivity)
        {
            Speed = speed;
            Health = health;
            Sensivity = sensivity;
        }
    }
}
