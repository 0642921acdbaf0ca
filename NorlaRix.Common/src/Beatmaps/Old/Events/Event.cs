/*
 * Base for old-format events, holding the offset every subclass shares.
 */
namespace NorlaRix.Common.Beatmaps.Old.Events;

public class Event
{
    public int Offset { get; set; }

    public Event(int offset)
    {
        Offset = offset;
    }
}
