/*
 * A timed tempo change, equal to another when both offset and BPM match exactly.
 */
namespace NorlaRix.Common
{
    public class BPMChange : Event, IEquatable<BPMChange>
    {
        public float BPM { get; set; }
        public BPMChange(int offset, float bpm) : base(offset)
        {
            BPM = bpm;
        }

        public bool Equals(BPMChange obj)
        {
            return obj.Offset == Offset && obj.BPM == BPM;
        }
    }

}
