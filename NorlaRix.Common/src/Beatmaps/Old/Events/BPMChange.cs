/*
 * Tempo-change event at an offset, compared by offset and BPM through IEquatable; EventParser
 * builds it from TimingPoint lines.
 */
namespace NorlaRix.Common.Beatmaps.Old.Events;

public class BPMChange : Event, IEquatable<BPMChange?>
{
    public float BPM { get; set; }

    public BPMChange(int offset, float bpm) : base(offset)
    {
        BPM = bpm;
    }

    public bool Equals(BPMChange? obj)
    {
        return obj is not null
               && obj.Offset == Offset 
               && obj.BPM == BPM;
    }
}
