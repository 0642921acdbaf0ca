/*
 * Defines JSON-mapped beatmap events for this migration namespace: an abstract base with a start
 * time and a type tag, and three concrete events for fever toggles, tempo changes and scroll speed
 * changes. Each subclass fixes its own EventType and defines value equality over its start time
 * and payload, with a hash code built from the same kind of fields.
 */
using NorlaRix.Common.Beatmaps.Enums;
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps.Migrations._1;

public abstract class Event
{
    [JsonProperty("type")]
    public abstract EventType Type { get; }

    [JsonProperty("start_time")]
    public int StartTime { get; set; }
}

public class Fever : Event
{
    [JsonProperty("state")]
    public bool State { get; set; }
    
    [JsonIgnore]
    public override EventType Type => EventType.Fever;

    public override int GetHashCode()
    {
        return HashCode.Combine(StartTime, State);
    }

    public override bool Equals(object? obj)
    {
        // The as-cast yields null for null or for any other type, including other Event
        // subclasses, so those compare unequal.
        var fever = obj as Fever;

        return fever is not null
               && fever.StartTime == StartTime
               && fever.State == State;
    }
}

public class BPMChange : Event
{
    [JsonProperty("bpm")]
    public float BPM { get; set; }
    
    [JsonProperty("beat_divisor")]
    public int BeatDivisor { get; set; }
    
    [JsonIgnore]
    public override EventType Type => EventType.TimingPoint;
    
    public override int GetHashCode()
    {
        return HashCode.Combine(StartTime, BPM, BeatDivisor);
    }

    public override bool Equals(object? obj)
    {
        var change = obj as BPMChange;

        return change is not null
               && change.StartTime == StartTime
               && change.BPM == BPM;
    }
}

public class SpeedChange : Event
{
    [JsonProperty("speed")]
    public float Speed { get; set; }
    
    [JsonIgnore]
    public override EventType Type => EventType.SpeedChange;

    public override int GetHashCode() => HashCode.Combine(StartTime, Speed);

    public override bool Equals(object? obj)
    {
        var change = obj as SpeedChange;
        
        // Speeds compare with exact float equality, so 1.5 and 1.50001 count as different changes.
        return change is not null
               && change.StartTime == StartTime
               && change.Speed == Speed;
    }
}
