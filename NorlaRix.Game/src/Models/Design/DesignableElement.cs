using System;
using System.Collections.Generic;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design.Elements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorlaRix.Game.Models.Design;

/// <summary>
/// One element of a design (box, sprite, text or container): when it is shown and how its
/// properties move. Type is written to design files and tells which element a stored entry is.
/// </summary>
[JsonConverter(typeof(DesignableElementConverter))]
public abstract class DesignableElement
{
    /// <summary>
    /// The name given in the editor; null shows the element's type instead.
    /// </summary>
    public string? Name { get; set; }

    public abstract DesignableElementType Type { get; }

    /// <summary>
    /// The element is shown from StartTime to EndTime (track milliseconds, both included).
    /// </summary>
    public double StartTime { get; set; }

    public double EndTime { get; set; }

    /// <summary>
    /// Drawing order among its siblings; lower is drawn above.
    /// </summary>
    public float DrawDepth { get; set; }

    public virtual List<DesignKeyframe> Keyframes { get; set; } = [];

    public override string ToString() => Name ?? Type.ToString();

    /// <summary>
    /// Reads a stored element as the class its Type names. Writing uses the default serialization.
    /// </summary>
    private class DesignableElementConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(DesignableElement).IsAssignableFrom(objectType);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var entry = JObject.Load(reader);

            DesignableElement element = entry[nameof(Type)]!.ToObject<DesignableElementType>() switch
            {
                DesignableElementType.Box => new DesignableBox(),
                DesignableElementType.Sprite => new DesignableSprite(),
                DesignableElementType.Text => new DesignableText(),
                DesignableElementType.Container => new DesignableContainer(),
                _ => throw new JsonSerializationException($"Unknown design element type {entry[nameof(Type)]}")
            };

            serializer.Populate(entry.CreateReader(), element);

            return element;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
