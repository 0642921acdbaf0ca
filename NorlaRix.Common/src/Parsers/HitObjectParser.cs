/*
 * Converts a hit object to and from one comma-separated line of six fields in record order:
 * offset, position, type, direction, hit sound and length. Serialize writes enum members as
 * numbers, and Deserialize accepts either numbers or member names, so its output reads back.
 */
namespace NorlaRix.Common.Parsers;

/// <summary>
/// Parses <see cref="HitObject"/> objects to strings and vice-versa
/// </summary>
public static class HitObjectParser
{
    public static HitObject Deserialize(string raw)
    {
        // No trimming or quoting: "1500,0,1,1,2,300" gives offset 1500, Top, Long, Right, Clap and
        // length 300.
        var values = raw.Split(",");

        // Any other field count is rejected before parsing starts, including a trailing comma,
        // which adds an empty sixth or seventh field.
        if (values.Length != 6)
            throw new InvalidOperationException($"An invalid amount of values was specified. Expected: 6 Actual: {values.Length}");
        
        if (!int.TryParse(values[0], out var offset))
            throw new InvalidOperationException("Error at index 0: Cannot parse the value to an integer.");
        if (!Enum.TryParse(values[1], out NotePosition position))
            throw new InvalidOperationException("Error at index 1: Cannot parse the value to a NotePosition enum.");
        if (!Enum.TryParse(values[2], out NoteType type))
            throw new InvalidOperationException("Error at index 2: Cannot parse the value to a NoteType enum.");
        if (!Enum.TryParse(values[3], out NoteDirection direction))
            throw new InvalidOperationException("Error at index 3: Cannot parse the value to a NoteDirection enum.");
        if (!Enum.TryParse(values[4], out NoteHitSound hitSound))
            throw new InvalidOperationException("Error at index 4: Cannot parse the value to a NoteHitSound enum.");
        if (!int.TryParse(values[5], out var length))
            throw new InvalidOperationException("Error at index 5: Cannot parse the value to an integer.");

        return new HitObject(offset, position, type, direction, hitSound, length);
    }
    public static string Serialize(HitObject hitobject)
    {
        return $"{hitobject.Offset},{(int)hitobject.Position},{(int)hitobject.Type},{(int)hitobject.Direction},{(int)hitobject.HitSound},{hitobject.Length}";
    }
}
