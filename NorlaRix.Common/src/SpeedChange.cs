/*
 * A timed speed multiplier; the constructor's velocity becomes Speed, and CommonBeatmap uses 1
 * before the first change.
 */
namespace NorlaRix.Common
{
    public class SpeedChange : Event, IEquatable<SpeedChange>
    {
        public float Speed { get; set; }
        public SpeedChange(int offset, float velocity) : base(offset)
        {
            Speed = velocity;
        }

        public bool Equals(SpeedChange obj)
        {
            return obj.Offset == Offset && obj.Speed == Speed;
        }
    }

}
