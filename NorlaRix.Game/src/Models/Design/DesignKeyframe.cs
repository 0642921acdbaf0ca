using System;
using NorlaRix.Game.Enums.Design;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using osu.Framework.Graphics;

namespace NorlaRix.Game.Models.Design;

/// <summary>
/// The value one property of a design element takes at one time of the track. Between two
/// keyframes of the same transformation the value moves with the easing of the later one.
/// </summary>
public class DesignKeyframe
{
    public DesignKeyframe()
    {
    }

    /// <summary>
    /// The shape design scripts use: box.Alpha(0.5, 200) becomes new DesignKeyframe(Alpha, 200, 0.5, easing).
    /// </summary>
    public DesignKeyframe(DesignableTransformationType transformation, double audioTime, object value, Easing easing)
    {
        Transformation = transformation;
        AudioTime = audioTime;
        Value = value;
        Easing = easing;
    }

    public DesignableTransformationType Transformation { get; set; }

    /// <summary>
    /// Track time in milliseconds.
    /// </summary>
    public double AudioTime { get; set; }

    /// <summary>
    /// A Colour4 for the colour transformations, a float for every other one.
    /// </summary>
    [JsonIgnore]
    public object Value { get; set; }

    public Easing Easing { get; set; } = Easing.None;

    /// <summary>
    /// Value as stored in a design file: a number, or [R, G, B, A] for a colour. Reading it back
    /// gives the float or Colour4 the interpolation code expects.
    /// </summary>
    [JsonProperty(nameof(Value))]
    private JToken SerializedValue
    {
        get => Value switch
        {
            Colour4 colour => new JArray(colour.R, colour.G, colour.B, colour.A),
            null => JValue.CreateNull(),
            _ => new JValue(Convert.ToSingle(Value))
        };
        set => Value = value?.Type switch
        {
            JTokenType.Array => new Colour4(value[0]!.Value<float>(), value[1]!.Value<float>(), value[2]!.Value<float>(), value[3]!.Value<float>()),
            null or JTokenType.Null => null,
            _ => value.Value<float>()
        };
    }
}
