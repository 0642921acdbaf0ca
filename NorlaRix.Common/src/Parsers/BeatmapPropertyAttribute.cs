/*
 * Attribute that tags a property with a name, set once through the constructor.
 */
namespace NorlaRix.Common.Parsers;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
public class BeatmapPropertyAttribute : Attribute
{
    public string Name { get; }
    
    public BeatmapPropertyAttribute(string name)
    {
        Name = name;
    }
}
