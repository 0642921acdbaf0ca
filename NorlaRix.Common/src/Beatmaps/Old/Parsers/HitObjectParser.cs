/*
 * Converts one old-format hit object to and from a line of six comma-separated fields: offset,
 * position, type, direction, hit sound and length.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;

namespace NorlaRix.Common.Beatmaps.Old.Parsers;

public static class HitObjectParser
{
    public static HitObject? Deserialize(string raw)
    {
        var vals = raw.Split(',');
        if(vals.Length != 6)
            throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 6 Actual: {vals.Length}");

        if(!int.TryParse(vals[0], out var offset))
            throw new InvalidOperationException("Error at index 0: Cannot parse the value to an integer.");

        // Enum fields accept a member name or any integer, including integers no member defines;
        // Serialize writes numbers, so round trips take the numeric path.
        if(!Enum.TryParse<NotePosition>(vals[1], out var pos))
            throw new InvalidOperationException("Error at index 1: Cannot parse the value to a NotePosition enum.");

        if(!Enum.TryParse<NoteType>(vals[2], out var type))
            throw new InvalidOperationException("Error at index 2: Cannot parse the value to a NoteType enum.");

        if(!Enum.TryParse<NoteDirection>(vals[3], out var direction))
            throw new InvalidOperationException("Error at index 3: Cannot parse the value to a NoteDirection enum.");

        if(!Enum.TryParse<NoteHitSound>(vals[4], out var hitSound))
            throw new InvalidOperationException("Error at index 4: Cannot parse the value to a NoteHitSound enum.");

        if(!int.TryParse(vals[5], out var length))
            throw new InvalidOperationException("Error at index 5: Cannot parse the value to an integer.");

        // Every failure throws, so null never comes back; e.g. "1000,0,1,0,0,250" gives offset
        // 1000, length 250 and enum values 0, 1, 0 and 0.
        return new HitObject(offset, pos, type, direction, hitSound, length);
    }

    public static string Serialize(HitObject hitobject)
    {
        return $"{hitobject.Offset},{(int) hitobject.Position},{(int) hitobject.Type},{(int) hitobject.Direction},{(int) hitobject.HitSound},{hitobject.Length}";
    }
}
