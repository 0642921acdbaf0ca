/*
 * Converts between a text layout of bracketed sections and typed objects, driven by attributes.
 * Properties of a root type carry BeatmapHeader to name a section; a normal section maps to an
 * object whose properties carry BeatmapProperty keys, read and written as key:value lines, while
 * an AllowAnyLines section maps to a string[] of raw lines. Deserialize first groups lines by
 * section and then fills a new instance by reflection; Serialize walks the same attributes the
 * other way. Deserialize accepts string, int, long, float, double and bool values, with bool
 * stored as 0 or 1.
 */
using System.Globalization;
using System.Reflection;

namespace NorlaRix.Common.Beatmaps.Old.Parsers;

public static class BeatmapParser
{
    /// <summary>
    /// T is built with Activator.CreateInstance and so needs a parameterless constructor; sections
    /// or keys with no matching property are ignored, and properties whose section or key is absent
    /// keep their defaults.
    /// </summary>
    public static T Deserialize<T>(string raw)
    {
        // Header names must be unique across T's properties; this check runs before any text is
        // read, so a badly annotated type fails even on empty input.
        var headers = typeof(T).GetProperties().Select(x => x.GetCustomAttribute<BeatmapHeaderAttribute>()).Where(x => x != null).ToArray();
        
        foreach(var header in headers)
            if(headers.Count(x => x.Name == header.Name) > 1) throw new InvalidOperationException("Multiple properties with the same beatmap header '" + header.Name + "' were found.");
        
        var curHeader = "";
        // Carriage returns are dropped so CRLF and LF text split alike; trimming and skipping
        // blank lines also absorbs the blank line Serialize puts between sections.
        var lines = raw.Replace("\r", "").Split('\n');
        
        var parsed = new Dictionary<string, List<(string, string)>>();

        for(int i = 0; i < lines.Length; i++)
        {
            var line = lines[i].Trim();
            if(line == "") continue;
            if(line.StartsWith("["))
            {
                if(!line.EndsWith("]"))
                    throw new InvalidOperationException($"Header in line {i+1} is missing a closing bracket.");
                // The section name is the text between the brackets, e.g. "[Metadata]" gives
                // "Metadata"; it is registered even if no property uses it, so a repeated unused
                // section still throws.
                curHeader = line[1..^1];
                if(parsed.ContainsKey(curHeader))
                    throw new InvalidOperationException($"The header {curHeader} is defined twice in line {i+1}.");
                parsed.Add(curHeader, new List<(string, string)>());
                continue;
            }

            if(curHeader == "")
                throw new InvalidOperationException($"Occurance of non-header data before the first header starts in line {i+1}");

            // Lines of sections that no property maps to are dropped without any colon or key
            // check.
            if(!headers.Any(x => x.Name == curHeader)) continue;
            
            if(headers.First(x => x.Name == curHeader).AllowAnyLines)
            {
                parsed[curHeader].Add((line, ""));
            }
            else
            {
                if (!line.Contains(':'))
                    throw new InvalidOperationException($"No colon found to seperate the key-value pair in line {i+1}");
            
                // The key is everything before the first colon and is not trimmed, so "Audio :
                // song.mp3" yields the key "Audio ", which matches no property and is ignored.
                var key = line.Split(':')[0];
                var value = string.Join(":", line.Split(':').Skip(1)); //If the value contains any colons, keep them
            
                // A repeated key within one section throws, so a later value never silently
                // replaces an earlier one.
                if(parsed[curHeader].Any(x => x.Item1 == key))
                    throw new InvalidCastException($"The key '{key}' is defined twice in header {curHeader} in line {i+1}");
                parsed[curHeader].Add((key, value));
            }
        }
        
        var asObject = (T)Activator.CreateInstance(typeof(T));
        foreach(var prop in typeof(T).GetProperties())
        {
            var header = prop.GetCustomAttribute<BeatmapHeaderAttribute>();
            if(header is null) continue;
            if(!parsed.ContainsKey(header.Name)) continue;

            object value;
            if (header.AllowAnyLines)
            {
                if(prop.PropertyType != typeof(string[]))
                    throw new InvalidCastException("AllowAnyLines beatmap headers only support the property type 'string[]'");
                prop.SetValue(asObject, parsed[header.Name].Select(x => x.Item1).ToArray());
            }
            else
            {
                // The section type also needs a parameterless constructor; keys absent from the
                // text keep whatever that constructor or an initializer set, such as Metadata's
                // empty Background.
                value = Activator.CreateInstance(prop.PropertyType);
                foreach (var p in prop.PropertyType.GetProperties())
                {
                    // Every public property of a section type is expected to carry
                    // BeatmapProperty, because its Name is read for each one.
                    var bproperty = p.GetCustomAttribute<BeatmapPropertyAttribute>();
                    if(parsed[header.Name].Any(x => x.Item1 == bproperty.Name))
                    {
                        var type = p.PropertyType;
                        var val = parsed[header.Name].First(x => x.Item1 == bproperty.Name).Item2;
                        if(type == typeof(string))
                        {
                            p.SetValue(value, val.Trim());
                            continue;
                        }
                        // res is always a long, so it is converted to the property's type before SetValue.
                        if(type == typeof(int) || type == typeof(long))
                        {
                            // Integers parse with the current culture and the default integer
                            // style, allowing only surrounding whitespace and a sign, so "1.5" or
                            // "1,000" throws.
                            if(!long.TryParse(val, out var res))
                                throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{header.Name}' to the expected type '{type}'");
                            // For an int property, Convert.ChangeType throws OverflowException
                            // when the value exceeds int's range, e.g. 3000000000.
                            p.SetValue(value, Convert.ChangeType(res, type));
                            continue;
                        }
                        // Like the float branch, double uses the invariant culture.
                        if(type == typeof(double))
                        {
                            if(!double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out var res))
                                throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{header.Name}' to the expected type '{type}'");
                            p.SetValue(value, res);
                            continue;
                        }
                        if(type == typeof(float))
                        {
                            if(!float.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out var res))
                                throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{header.Name}' to the expected type '{type}'");
                            p.SetValue(value, res);
                            continue;
                        }
                        if(type == typeof(bool))
                        {
                            // Booleans accept only the integers 0 and 1; text such as "true" or
                            // "2" throws.
                            if(!(int.TryParse(val, out var v) && v >= 0 && v <= 1))
                                throw new InvalidCastException($"Cannot cast value of key '{bproperty.Name}' in the header '{header.Name}' to the expected type '{type}'");
                            p.SetValue(value, v == 1);
                            continue;
                        }
                        // Any other property type throws only when its key is present in the text;
                        // absent keys never reach this check.
                        throw new InvalidOperationException($"Unsupported property type of property '{p.Name}': '{p.PropertyType}'");
                    }
                }
                prop.SetValue(asObject, value);
            }
        }
        return asObject;
    }
    
    /// <summary>
    /// Writes each non-null header property of obj as a "[Name]" line followed by its lines, with
    /// one blank line between sections. Null section objects and null values inside a section are
    /// omitted, so they come back as defaults when read.
    /// </summary>
    public static string Serialize<T>(T obj)
    {
        var headerDict = new Dictionary<string, string[]>();

        foreach (var prop in typeof(T).GetProperties())
        {
            var header = prop.GetCustomAttribute<BeatmapHeaderAttribute>();
            if(prop.GetValue(obj) is null) continue;//Null properties wont be saved
            
            if (header is null) continue;
            if(headerDict.ContainsKey(header.Name))
                throw new InvalidOperationException("Multiple properties with the same beatmap header '" + header.Name + "' were found.");

            headerDict.Add(header.Name, null);
            
            if (header.AllowAnyLines)
            {
                if(prop.PropertyType != typeof(string[]))
                    throw new InvalidCastException("AllowAnyLines beatmap headers only support the property type 'string[]'");
                // The array is written as is; an empty array yields a section with no lines, which
                // reads back as an empty array.
                headerDict[header.Name] = (string[]) prop.GetValue(obj);
            }
            else
            {
                var props = prop.PropertyType.GetProperties();
                var parsed = new Dictionary<string, string>();
                foreach (var p in props)
                {
                    if(p.GetValue(prop.GetValue(obj)) is null) continue;//Null properties wont be saved
                    
                    var beatmapProp = p.GetCustomAttribute<BeatmapPropertyAttribute>();
                    if(parsed.ContainsKey(beatmapProp.Name)) 
                        throw new InvalidCastException("The key '" + beatmapProp.Name + "' is defined twice in header " + header.Name);
                    // Values are written with the invariant culture, and booleans as 0 or 1.
                    var pv = p.GetValue(prop.GetValue(obj));
                    // A long Preview of 1500 under the key PreviewPoint is written as
                    // "PreviewPoint:1500", and a string value containing a colon reads back whole
                    // because Deserialize splits only at the first one.
                    parsed.Add(beatmapProp.Name, pv is bool bv ? (bv ? "1" : "0") : Convert.ToString(pv, CultureInfo.InvariantCulture));
                }
                headerDict[header.Name] = parsed.Select(x => x.Key + ":" + x.Value).ToArray();
            }
        }

        return string.Join("\n\n", headerDict.Select(x => "[" + x.Key + "]\n" + string.Join("\n", x.Value)));
    }

    /// <summary>
    /// Runs a sample text through Deserialize into TestBeatmap and back through Serialize; the
    /// result is neither checked nor returned.
    /// </summary>
    public static void Test()
    {
        var des = Deserialize<TestBeatmap>("[Header1]\nkey:value\nkey2:value2\n[Header2]\npog:yes\n[AnyLines]\nline1\nline2\nline3\nline4");
        var ser = Serialize(des);
    }
}

/// <summary>
/// Sample root type for Test, covering keyed sections, a raw-lines section and a section absent
/// from the sample text.
/// </summary>
public class TestBeatmap
{
    [BeatmapHeader("Header1")]
    public Header1 Header1 { get; }
    [BeatmapHeader("Header2")]
    public Header2 Header2 { get; }
    [BeatmapHeader("AnyLines", AllowAnyLines = true)]
    public string[] AnyLines { get; }
    
    [BeatmapHeader("unset")]
    public Header1 UnsetHeader { get; }
}

public class Header1
{
    [BeatmapProperty("key")]
    public string Key { get; }
    [BeatmapProperty("key2")]
    public string Key2 { get; }
}

public class Header2
{
    [BeatmapProperty("pog")]
    public string Pog { get; }
    [BeatmapProperty("non-existing")]
    public string NonExisting { get; }
}
