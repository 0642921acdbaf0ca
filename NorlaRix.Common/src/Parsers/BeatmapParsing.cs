namespace NorlaRix.Common.Parsers;

#region Attributes

// Specify that a property of a beatmap is a beatmap header.
[AttributeUsage(AttributeTargets.Property)]
public class BeatmapHeaderAttribute : Attribute
{
    public BeatmapHeaderAttribute(string name)
    {
        Name = name;
    }
    public string Name { get; private set; }
    /// <summary>
    /// When true, the section is read as raw lines into a string[] property instead of key-value
    /// pairs.
    /// </summary>
    public bool AllowAnyLines { get; init; } = false;
}

// Specify that a property of a beatmap header property is the actual key of a key-value pair.
[AttributeUsage(AttributeTargets.Property)]
public class BeatmapPropertyAttribute : Attribute
{
    public BeatmapPropertyAttribute(string name)
    {
        Name = name;
    }

    /// <summary>
    /// The key matched exactly, including case, against the text before the first colon.
    /// </summary>
    public string Name { get; private set; }
}

#endregion
