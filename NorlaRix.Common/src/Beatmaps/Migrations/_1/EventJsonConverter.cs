/*
 * Turns a list of events into a JSON array and back. Writing serializes each event, then adds its
 * EventType number under "type". Reading switches on that number to create the matching subclass
 * and fills it from the same object. A type number outside the three known kinds fails the whole
 * read.
 */
using NorlaRix.Common.Beatmaps.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorlaRix.Common.Beatmaps.Migrations._1;

/// <summary>
/// Writes each event with its "type" key and reads it back as the subclass that type names.
/// </summary>
public class EventJsonConverter : JsonConverter<List<Event>>
{
    public override void WriteJson(JsonWriter writer, List<Event>? value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var ev in value ?? new List<Event>())
        {
            var obj = JObject.FromObject(ev, serializer);
            // ReadJson depends on this number, so an event written without it could not be read
            // back.
            obj["type"] = (int)ev.Type;
            obj.WriteTo(writer);
        }
        writer.WriteEndArray();
    }

    public override List<Event>? ReadJson(JsonReader reader, Type objectType, List<Event>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null becomes an empty list rather than null.
        if (reader.TokenType == JsonToken.Null)
            return new List<Event>();

        var list = new List<Event>();
        foreach (var token in JArray.Load(reader))
        {
            Event ev = (EventType)token.Value<int>("type") switch
            {
                EventType.Fever => new Fever(),
                EventType.TimingPoint => new BPMChange(),
                EventType.SpeedChange => new SpeedChange(),
                var other => throw new JsonSerializationException($"Unknown event type {other}")
            };
            // The object is populated into the instance picked above, so its fields land on the
            // concrete subclass.
            serializer.Populate(token.CreateReader(), ev);
            list.Add(ev);
        }
        return list;
    }
}
