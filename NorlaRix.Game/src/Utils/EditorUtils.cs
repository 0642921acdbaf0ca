using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using Newtonsoft.Json.Linq;
using osu.Framework.Graphics;

namespace NorlaRix.Game.Utils;

public static class EditorUtils
{
    /// <summary>
    /// Whether a note spanning from one time to the other (in either order, ends included) fits on
    /// the track of that position and direction: no note there overlaps it, leaving out the notes
    /// given in except (the ones being moved).
    /// </summary>
    public static bool CheckNotePosition(this List<HitObject> hitObjects, double from, double to, NotePosition position, NoteDirection direction,
                                         IEnumerable<HitObject>? except = null)
    {
        double start = Math.Min(from, to);
        double end = Math.Max(from, to);
        var excluded = except?.ToList() ?? [];

        return !hitObjects.Any(note => note.Position == position && note.Direction == direction
                                       && !excluded.Any(e => ReferenceEquals(e, note))
                                       && note.StartTime <= end && note.StartTime + note.Length >= start);
    }

    /// <summary>
    /// Reads the set's legacy design board (the first *.ddb file in the set folder) into a design,
    /// or gives null when the set has none.
    /// </summary>
    /// <remarks>
    /// A .ddb file is a JSON array of the old board's elements. Each has a Type ("Box", "Sprite" or
    /// "Text"), a Depth, a Path for sprites (relative to the set's "sb" folder), Text, Font and
    /// Italic for texts, and KeyFrames: snapshots of every property at an Offset (ms), with the
    /// easing of each property group in Easings (Position, Size, Effects, Alpha, Rotation,
    /// Colours). Each snapshot becomes one keyframe per property; the element is shown from its
    /// first snapshot to its last. Everything goes to the background layer, the old board having
    /// only one.
    /// </remarks>
    public static BeatmapDesign? ReadAndConvertLegacyDesign(Beatmap beatmap)
    {
        var file = Directory.EnumerateFiles(beatmap.Set.SetPath, "*.ddb").FirstOrDefault();

        if (file == null)
            return null;

        var design = new BeatmapDesign();

        foreach (var legacy in JArray.Parse(File.ReadAllText(file)).Cast<JObject>())
            design.BackgroundLayer.Add(convertLegacyElement(legacy));

        return design;
    }

    private static DesignableElement convertLegacyElement(JObject legacy)
    {
        DesignableElement element = (string?)legacy["Type"] switch
        {
            "Sprite" => new DesignableSprite { SpritePath = Path.Combine("..", "sb", (string?)legacy["Path"] ?? string.Empty) },
            "Text" => new DesignableText
            {
                Text = (string?)legacy["Text"] ?? string.Empty,
                Font = (string?)legacy["Font"] ?? Constants.Fonts.DEFAULT_DESIGNABLE_TEXT_FONT,
                IsItalic = (bool?)legacy["Italic"] ?? false
            },
            _ => new DesignableBox()
        };

        element.DrawDepth = (float?)legacy["Depth"] ?? 0;

        var snapshots = legacy["KeyFrames"]?.Cast<JObject>().OrderBy(s => (double?)s["Offset"] ?? 0).ToList() ?? [];

        if (snapshots.Count == 0)
            return element;

        element.StartTime = (double?)snapshots[0]["Offset"] ?? 0;
        element.EndTime = (double?)snapshots[^1]["Offset"] ?? 0;

        foreach (var snapshot in snapshots)
            element.Keyframes.AddRange(convertSnapshot(snapshot, element.Type));

        return element;
    }

    /// <summary>
    /// The property each legacy snapshot field maps to, and the easing group it moves with.
    /// </summary>
    private static readonly (string Field, DesignableTransformationType Transformation, string EasingGroup)[] legacy_fields =
    [
        ("X", DesignableTransformationType.X, "Position"),
        ("Y", DesignableTransformationType.Y, "Position"),
        ("Width", DesignableTransformationType.Width, "Size"),
        ("Height", DesignableTransformationType.Height, "Size"),
        ("ScaleX", DesignableTransformationType.ScaleX, "Size"),
        ("ScaleY", DesignableTransformationType.ScaleY, "Size"),
        ("CornerRadius", DesignableTransformationType.CornerRadius, "Effects"),
        ("BorderThickness", DesignableTransformationType.BorderThickness, "Effects"),
        ("ShadowRadius", DesignableTransformationType.ShadowRadius, "Effects"),
        ("Alpha", DesignableTransformationType.Alpha, "Alpha"),
        ("Rotation", DesignableTransformationType.Rotation, "Rotation"),
        ("Colour", DesignableTransformationType.Colour, "Colours"),
        ("BorderColour", DesignableTransformationType.BorderColour, "Colours"),
        ("ShadowColour", DesignableTransformationType.ShadowColour, "Colours"),
    ];

    private static IEnumerable<DesignKeyframe> convertSnapshot(JObject snapshot, DesignableElementType type)
    {
        double offset = (double?)snapshot["Offset"] ?? 0;
        var easings = snapshot["Easings"] as JObject;

        foreach (var (field, transformation, easingGroup) in legacy_fields)
        {
            // A text's width follows its content; only its height (the font size) is kept.
            if (snapshot[field] is not { } token || (type == DesignableElementType.Text && transformation == DesignableTransformationType.Width))
                continue;

            object value = token is JObject colour
                ? new Colour4((float?)colour["R"] ?? 0, (float?)colour["G"] ?? 0, (float?)colour["B"] ?? 0, (float?)colour["A"] ?? 1)
                : (float)token;

            yield return new DesignKeyframe(transformation, offset, value, easings?[easingGroup]?.ToObject<Easing>() ?? Easing.None);
        }
    }
}
