/*
 * A timed event switching fever on or off; CommonBeatmap reads the last State before an offset.
 */
namespace NorlaRix.Common
{
    public class Fever : Event, IEquatable<Fever>
    {
        public bool State { get; set; }
        public Fever(int offset, bool state) : base(offset)
        {
            State = state;
        }

        public bool Equals(Fever obj)
        {
            return obj.Offset == Offset && obj.State == State;
        }
    }

}
