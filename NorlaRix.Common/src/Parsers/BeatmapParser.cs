/*
 * Converts between a bracket-sectioned text format and objects by reflection. Deserialize reads
 * the headers, collects each section's lines into a dictionary as key-value pairs or raw lines,
 * then builds T and its nested section objects from BeatmapHeader and BeatmapProperty attributes.
 * Serialize walks the same attributes the other way and writes sections separated by blank lines.
 * Both need T and each section type to have public parameterless constructors, and every property
 * of a key-value section type to carry BeatmapPropertyAttribute. Section and key names are matched
 * case-sensitively.
 */
using System.Reflection;

namespace NorlaRix.Common.Parsers;

public static class BeatmapParser
{
    public static T Deserialize<T>(string raw) {
        // Gathers the header attributes of T's public properties and skips unmarked ones. The loop
        // below rejects T if two of them share a name, since that section would be ambiguous.
        var props = typeof(T).GetProperties().Select(x => x.GetCustomAttribute(typeof (BeatmapHeaderAttribute))).Where(x => x != null).ToArray();
        foreach (var attr in props) {
            if (props.Count(x => ((BeatmapHeaderAttribute)x!).Name == ((BeatmapHeaderAttribute)attr!).Name) > 1)
                throw new InvalidOperationException($"Multiple properties with the same beatmap header '{((BeatmapHeaderAttribute)attr!).Name}' were found.");
        }

        // Stays empty until the first header line; any data line seen while it is empty is
        // rejected.
        string curHeader = "";
        // Removing carriage returns makes Windows and Unix line endings split the same way.
        var lines = raw.Replace("\r", "").Split("\n");
        var beatmap = new Dictionary<string, List<(string, string)>>();

        for (var i = 0; i < lines.Length; i++) {
            // Trimming ignores indentation and treats whitespace-only lines as empty.
            var line = lines[i].Trim();
            if (line == "")
                continue;
            if (line.StartsWith("[")) { // we are dealing with a new Beatmap header (e.g. [Properties])
                if (!line.EndsWith("]"))
                    throw new InvalidOperationException($"Header in line {i + 1} is missing a closing bracket.");
                // Strips the brackets, so "[Properties]" becomes "Properties". Inner spaces stay,
                // so "[ A ]" gives " A ".
                curHeader = line[1..^1];
                if (beatmap.ContainsKey(curHeader))
                    throw new InvalidOperationException($"The header {curHeader} is defined twice in line {i + 1}.");
                // Sections that T does not declare are still registered, so their duplicates are
                // caught, but their lines are dropped below.
                beatmap.Add(curHeader, new ());
            }
            else {
                if (curHeader == "")
                    throw new InvalidOperationException($"Occurance of non-header data before the first header starts in line {i + 1}");
                if (props.Any(x => ((BeatmapHeaderAttribute)x!).Name == curHeader)) {
                    if (props.First(x => ((BeatmapHeaderAttribute)x!).Name == curHeader) is BeatmapHeaderAttribute header && header.AllowAnyLines)
                        beatmap[curHeader].Add((line, ""));
                    else {
                        if (!line.Contains(":"))
                            throw new InvalidOperationException($"No colon found to seperate the key-value pair in line {i + 1}");
                        // Splits at the first colon only: "Title:A:B" gives key "Title" and value
                        // "A:B". The key is not trimmed, so "Title :A" stores key "Title ", which
                        // no property matches.
                        var key = line.Split(":")[0];
                        var value = string.Join(":", line.Split(":").Skip(1));
                        // A repeated key within one section is rejected, not overwritten; raw-line
                        // sections may repeat lines freely.
                        if (beatmap[curHeader].Any((x) => x.Item1 == key))
                            throw new InvalidCastException($"The key '{key}' is defined twice in header {curHeader} in line {i + 1}");
                        beatmap[curHeader].Add((key, value));
                    }

                }
            }
        }
        // Properties whose section is absent from the text keep their default values.
        object ret = Activator.CreateInstance(typeof(T))!;
        foreach (var prop in typeof(T).GetProperties()) {
            if (prop.GetCustomAttribute(typeof(BeatmapHeaderAttribute)) is BeatmapHeaderAttribute attr && beatmap.ContainsKey(attr.Name)) {
                if (attr.AllowAnyLines) {
                    if (prop.PropertyType != typeof (string[]))
                        throw new InvalidCastException("AllowAnyLines beatmap headers only support the property type 'string[]'");
                    // Raw sections keep their lines in file order, and the empty placeholder
                    // values are dropped.
                    var lineArr = beatmap[attr.Name].Select(x => x.Item1).ToArray();
                    prop.SetValue(ret, lineArr);
                }
                else {
                    // Only keys the section type declares are read: unknown keys are ignored and
                    // missing ones keep their defaults.
                    var nested = Activator.CreateInstance(prop.PropertyType)!;
                    foreach (var header in prop.PropertyType.GetProperties()) {
                        var bproperty = (BeatmapPropertyAttribute)header.GetCustomAttribute(typeof(BeatmapPropertyAttribute))!;
                        if (beatmap[attr.Name].Any(x => x.Item1 == bproperty.Name)) {
                            var type = header.PropertyType;
                            var value = beatmap[attr.Name].First(x => x.Item1 == bproperty.Name).Item2;
                            if (type == typeof(string)) {
                                header.SetValue(nested, value.Trim());
                            }
                            else if (type == typeof(int) || type == typeof(long)) {
                                // Both int and long parse as long first; ChangeType then narrows
                                // to int and throws OverflowException for values outside the int
                                // range, such as 3000000000.
                                if (!long.TryParse(value, out long num))
                                    throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{attr.Name}' to the expected type '{type}'");
                                header.SetValue(nested, Convert.ChangeType(num, type));
                            }
                            else if (type == typeof(double)) {
                                // double and float parse with the current culture, so the decimal
                                // separator follows the machine's settings.
                                if (!double.TryParse(value, out double num))
                                    throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{attr.Name}' to the expected type '{type}'");
                                header.SetValue(nested, num);
                            }
                            else if (type == typeof(float)) {
                                if (!float.TryParse(value, out float num))
                                    throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{attr.Name}' to the expected type '{type}'");
                                header.SetValue(nested, num);
                            }
                            else if (type == typeof(bool)) {
                                // Booleans must be written as 0 or 1; "true", "2" and "-1" are
                                // rejected.
                                if (!int.TryParse(value, out int num) || num < 0 || num > 1)
                                    throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{attr.Name}' to the expected type '{type}'");
                                header.SetValue(nested, num == 1);
                            }
                            else
                                throw new InvalidOperationException($"Unsupported property type of property '{header.Name}': '{header.PropertyType}'");
                        }
                    }
                    // The section object is assigned even when none of its keys were present,
                    // leaving all its fields at their defaults.
                    prop.SetValue(ret, nested);
                }
            }
        }


        return (T)ret;
    }

    /// <summary>
    /// Sections come out as "[Name]" followed by their lines, joined by one empty line; properties
    /// whose value is null are omitted.
    /// </summary>
    public static string Serialize<T>(T obj)
    {
        var data = new Dictionary<string, string[]>();

        foreach (var property in typeof(T).GetProperties())
        {
            if (property.GetValue(obj) is null)
                continue;
            
            // We claim that this property is on the top-level of a Beatmap so it needs a [BeatmapHeaderAttribute()]
            var attr = (BeatmapHeaderAttribute)property.GetCustomAttribute(typeof(BeatmapHeaderAttribute))!;

            // A non-null property without the attribute is skipped rather than rejected.
            if (attr != null)
            {
                // Check if any other property uses that header name.
                if (data.ContainsKey(attr.Name))
                    throw new InvalidOperationException(
                        $"Multiple properties with the same beatmap header '{attr.Name}' were found.");

                // The name is registered before the section is filled, so a later property with
                // the same header fails the check above.
                data.Add(attr.Name, null!);

                if (attr.AllowAnyLines)
                {
                    if (property.PropertyType != typeof(string[]))
                        throw new InvalidCastException("AllowAnyLines beatmap headers only support the property type 'string[]'");

                    // Raw sections are written back line for line; an empty array yields just the
                    // header.
                    data[attr.Name] = (string[])property.GetValue(obj)!;
                }
                else
                {
                    // additional header level
                    var properties = property.PropertyType.GetProperties();
                    var dict = new Dictionary<string, string>();
                    foreach (var childproperty in properties)
                    {
                        // Null fields such as unset optional strings are omitted, so they read
                        // back as null.
                        if (childproperty.GetValue(property.GetValue(obj)) is null)
                            continue;

                        var bproperty = (BeatmapPropertyAttribute)childproperty.GetCustomAttribute(typeof(BeatmapPropertyAttribute))!;

                        if (dict.ContainsKey(bproperty.Name))
                            throw new InvalidCastException($"The key '{bproperty.Name}' is defined twice in header {attr.Name}");

                        // Values are written with ToString in the current culture, and bools come
                        // out as the 1 or 0 that Deserialize accepts.
                        var childValue = childproperty.GetValue(property.GetValue(obj))!;
                        dict.Add(bproperty.Name, childValue is bool b ? (b ? "1" : "0") : childValue.ToString()!);
                    }

                    // Pairs are written as key:value with no spaces, so Key=value and Key2=value2
                    // become "key:value" and "key2:value2" under "[Header1]".
                    data[attr.Name] = dict.Select(x => x.Key + ":" + x.Value).ToArray();
                }
            }
        }

        return string.Join("\n\n", data.Select(x => "[" + x.Key + "]" + "\n" + string.Join("\n", x.Value)));
    }

    /// <summary>
    /// Round-trips a sample through TestBeatmap: Header1 and Header2 are filled, and AnyLines gets
    /// four lines. UnsetHeader and the "non-existing" key stay null and are left out of the
    /// serialized text, which is then discarded.
    /// </summary>
    public static void Test()
    {
        Serialize<TestBeatmap>(Deserialize<TestBeatmap>("[Header1]\nkey:value\nkey2:value2\n[Header2]\npog:yes\n[AnyLines]\nline1\nline2\nline3\nline4"));
    }
}

/// <summary>
/// Sample target type with three sections the sample text provides and one it never does.
/// </summary>
public class TestBeatmap
{
    [BeatmapHeader("Header1")]
    public Header1 Header1 { get; private set; }
    [BeatmapHeader("Header2")]
    public Header2 Header2 { get; private set; }
    [BeatmapHeader("AnyLines", AllowAnyLines = true)]
    public string[] AnyLines { get; private set; }
    [BeatmapHeader("unset")]
    public Header1 UnsetHeader { get; private set; }
}

public class Header1
{
    [BeatmapProperty("key")]
    public string Key { get; private set; }
    [BeatmapProperty("key2")]
    public string Key2 { get; private set; }
}

public class Header2
{
    [BeatmapProperty("pog")]
    public string Pog { get; private set; }
    [BeatmapProperty("non-existing")]
    public string NonExisting { get; private set; }
}
