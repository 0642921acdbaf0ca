/*
 * Reads and writes old-format events as comma-separated lines whose first field is the EventType,
 * followed by an integer offset and one value. Deserialize validates each field and builds a
 * Fever, BPMChange or SpeedChange; Serialize writes the same layout with the type as its number.
 */
using System.Globalization;
using NorlaRix.Common.Beatmaps.Enums;
using NorlaRix.Common.Beatmaps.Old.Events;

namespace NorlaRix.Common.Beatmaps.Old.Parsers;

public static class EventParser
{
    public static Event? Deserialize(string raw)
    {
        var vals = raw.Split(',');

        // Enum.TryParse accepts a member name or any integer, case-sensitively; an integer no
        // member defines, or a member without a case below, falls through the switch and returns
        // null.
        if(!Enum.TryParse<EventType>(vals[0], out EventType type))
            throw new InvalidOperationException("Error at index 0: Cannot parse the value to an EventType.");
        
        switch(type)
        {
            case EventType.Fever:
            {
                // Every kind needs exactly three fields: the type, the offset and one value.
                if(vals.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {vals.Length}");
                
                if(!int.TryParse(vals[1], out var off))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                
                // Fever state is 0 or 1 only; "true" or 2 throws.
                if(!int.TryParse(vals[2], out var state) || state < 0 || state > 1)
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a bool.");
                
                return new Fever(off, state == 1);
            }
            case EventType.TimingPoint:
            {
                if(vals.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {vals.Length}");
                
                if(!int.TryParse(vals[1], out var off))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                
                // The invariant culture makes "150.5" parse in any locale; NumberStyles.Any would
                // also accept a thousands separator, but commas already split fields, so "1,000"
                // arrives as four fields and fails the count.
                if(!float.TryParse(vals[2], NumberStyles.Any, CultureInfo.InvariantCulture,out var bpm))
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a float.");
                
                return new BPMChange(off, bpm);
            }
            case EventType.SpeedChange: 
            {
                if(vals.Length != 3)
                    throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 3 Actual: {vals.Length}");
                
                if(!int.TryParse(vals[1], out var off))
                    throw new InvalidOperationException("Error at index 1: Cannot parse the value to an interger.");
                
                if(!float.TryParse(vals[2], NumberStyles.Any, CultureInfo.InvariantCulture,out var vel))
                    throw new InvalidOperationException("Error at index 2: Cannot parse the value to a float.");
                
                return new SpeedChange(off, vel);
            }
        }

        return null;
    }

    /// <summary>
    /// Floats are written with the invariant culture, so the decimal point never becomes a comma
    /// that Deserialize splits on.
    /// </summary>
    public static string Serialize(Event evnt)
    {
        // E.g. a SpeedChange at offset 3000 with speed 1.25 becomes the SpeedChange code followed
        // by ",3000,1.25", which Deserialize reads back to an equal event.
        return evnt switch
        {
            Fever fev => $"{(int) EventType.Fever},{fev.Offset},{(fev.State ? 1 : 0)}",
            BPMChange bpm => $"{(int) EventType.TimingPoint},{bpm.Offset},{bpm.BPM.ToString(CultureInfo.InvariantCulture)}",
            SpeedChange vel => $"{(int) EventType.SpeedChange},{vel.Offset},{vel.Speed.ToString(CultureInfo.InvariantCulture)}",
            _ => throw new InvalidOperationException("Cannot determine the event type.")
        };
    }
}
