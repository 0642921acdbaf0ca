/*
 * Scroll speed event at an offset; the constructor stores its velocity argument in Speed, and
 * equality needs identical offset and speed.
 */
namespace NorlaRix.Common.Beatmaps.Old.Events;

public class SpeedChange : Event, IEquatable<SpeedChange?>
{
    public float Speed { get; set; }

    public SpeedChange(int offset, float velocity) : base(offset)
    {
        Speed = velocity;
    }

    public bool Equals(SpeedChange? obj)
    {
        return obj is not null 
               && obj.Offset == Offset
               && obj.Speed == Speed;
    }
}
