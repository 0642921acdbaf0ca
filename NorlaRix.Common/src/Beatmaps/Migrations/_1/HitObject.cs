/*
 * Holds one note of a migration-format beatmap as a JSON-mapped object, with timing, lane
 * position, kind, direction, hit sounds for both ends and a speed, and gives it value equality.
 * Equals and GetHashCode cover the same fields, so equal notes also hash alike when used as set or
 * dictionary keys.
 */
using NorlaRix.Common.Beatmaps.Enums.Notes;
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps.Migrations._1;

public class HitObject
{
    [JsonProperty("start_time")]
    public int StartTime { get; set; }
    
    [JsonProperty("length")]
    public int Length { get; set; }
    
    [JsonProperty("position")]
    public NotePosition Position { get; set; }
    
    [JsonProperty("type")]
    public NoteType Type { get; set; }
    
    [JsonProperty("direction")]
    public NoteDirection Direction { get; set; }
    
    [JsonProperty("start_hit_sound")]
    public NoteHitSound StartHitSound { get; set; }

    [JsonProperty("start_hit_sound_group")]
    public int StartHitSoundGroup { get; set; }
    
    [JsonProperty("start_hit_sound_volume")]
    public float StartHitSoundVolume { get; set; }
    
    [JsonProperty("end_hit_sound")]
    public NoteHitSound EndHitSound { get; set; }
    
    [JsonProperty("end_hit_sound_volume")]
    public float EndHitSoundVolume { get; set; }
    
    [JsonProperty("end_hit_sound_group")]
    public int EndHitSoundGroup { get; set; }

    [JsonProperty("speed")] 
    public float Speed { get; set; }

    public override int GetHashCode()
    {
        // StartHitSoundGroup and EndHitSoundGroup are left out here and in Equals, so two notes
        // differing only in hit sound group compare equal and hash the same.
        var hash = new HashCode();
        hash.Add(StartTime);
        hash.Add(Length);
        hash.Add(Position);
        hash.Add(Type);
        hash.Add(Direction);
        hash.Add(StartHitSound);
        hash.Add(StartHitSoundVolume);
        hash.Add(EndHitSound);
        hash.Add(EndHitSoundVolume);
        hash.Add(Speed);
        return hash.ToHashCode();
    }

    public override bool Equals(object? obj)
    {
        var hit = obj as HitObject;

        // Volumes and speed compare with exact float equality, and a null or non-HitObject
        // argument yields false.
        return hit != null
               && hit.StartTime == StartTime
               && hit.Length == Length
               && hit.Position == Position
               && hit.Type == Type
               && hit.Direction == Direction
               && hit.StartHitSound == StartHitSound
               && hit.StartHitSoundVolume == StartHitSoundVolume
               && hit.EndHitSound == EndHitSound
               && hit.EndHitSoundVolume == EndHitSoundVolume
               && hit.Speed == Speed;
    }
}
