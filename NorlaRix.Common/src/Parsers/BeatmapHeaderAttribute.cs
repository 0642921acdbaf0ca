/*
 * Attribute that tags a property with a header name and an optional AllowAnyLines flag.
 */
namespace NorlaRix.Common.Parsers;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
public class BeatmapHeaderAttribute : Attribute
{
    public string Name { get; }
    public bool AllowAnyLines { get; set; }

    public BeatmapHeaderAttribute(string name)
    {
        Name = name;
    }
}
