/*
 * Event turning fever on or off at an offset; equal to another Fever when offset and state match.
 */
namespace NorlaRix.Common.Beatmaps.Old.Events;

public class Fever : Event, IEquatable<Fever?>
{
    public bool State { get; set; }

    public Fever(int offset, bool state) : base(offset)
    {
        State = state;
    }

    public bool Equals(Fever? obj)
    {
        return obj is not null
               && obj.Offset == Offset
               && obj.State == State;
    }
}
