/*
 * Converts events to and from comma-separated lines: the event type, an integer offset, then one
 * value. Deserialize picks a branch by the parsed type, requires exactly three fields and parses
 * each in turn, throwing InvalidOperationException that names the failing index. Serialize writes
 * 0, 1 or 2 by the event's runtime class, then the same two fields, so its lines read back through
 * Deserialize.
 */
namespace NorlaRix.Common.Parsers;

/// <summary>
/// Parses <see cref="Event"/> objects to strings and vice-versa
/// </summary>
public static class EventParser
{
    /// <summary>
    /// Turns one comma-separated event line into an Event. The first field selects the type, by its
    /// name or its number.
    /// </summary>
    public static Event Deserialize(string raw)
    {
        // Every comma splits, so a value written with a thousands separator, such as
        // "1,500,1,200.5", gives four fields and fails the count check.
        var values = raw.Split(",");

        // Enum.TryParse takes a member name or any integer string, and it succeeds for a number
        // that has no member.
        if (!Enum.TryParse<EventType>(values[0], out var eventType))
            throw new InvalidOperationException("Error at index 0: Cannot parse the value to an EventType.");

        switch (eventType)
        {
            case EventType.Fever:
                if (values.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {values.Length}");
                if (!int.TryParse(values[1], out var offset))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                // Only 0 and 1 are accepted, so "0,1000,2" throws even though 2 parses as an
                // integer.
                if (!int.TryParse(values[2], out var state) || state < 0 || state > 1)
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a bool.");
                return new Fever(offset, state == 1);
            case EventType.TimingPoint:
                if (values.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {values.Length}");
                if (!int.TryParse(values[1], out var offset2))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                // The invariant culture makes a dot the decimal separator on every machine:
                // "1,2000,128.5" gives 128.5 whatever the system locale.
                if (!float.TryParse(values[2], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var BPM))
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a float.");
                return new BPMChange(offset2, BPM);
            case EventType.SpeedChange:
                if (values.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {values.Length}");
                if (!int.TryParse(values[1], out var offset3))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                if (!float.TryParse(values[2], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var speed))
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a float.");
                return new SpeedChange(offset3, speed);

        }

        // Reached only when the first field parses to a number that has no EventType member.
        return null;
    }
    /// <summary>
    /// Writes the numeric EventType first, so output matches what Deserialize accepts for each
    /// event type.
    /// </summary>
    public static string Serialize(Event evnt)
    {
        if (evnt is Fever)
        {
            var evnt2 = (evnt as Fever)!;
            // The flag is written as 1 or 0, the only state values Deserialize accepts.
            return $"0,{evnt2.Offset},{(evnt2.State ? 1 : 0)}";
        }
        if (evnt is BPMChange)
        {
            var evnt2 = (evnt as BPMChange)!;
            // Invariant formatting writes the float with a dot, matching the invariant parse on
            // the way back in.
            return FormattableString.Invariant($"1,{evnt2.Offset},{evnt2.BPM}");
        }
        if (evnt is SpeedChange)
        {
            var evnt2 = (evnt as SpeedChange)!;
            return FormattableString.Invariant($"2,{evnt2.Offset},{evnt2.Speed}");
        }

        // Any Event subclass other than these three cannot be written.
        throw new InvalidOperationException("Cannot determine the event type.");
    }
}
