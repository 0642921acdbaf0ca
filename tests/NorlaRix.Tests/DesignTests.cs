/*
 * Checks that a design survives Newtonsoft JSON: it is read from a file, edited the way the editor
 * edits it, written, and read back with the element types, keyframe values and easings intact. A
 * second test converts a legacy .ddb file found in the set folder into a BeatmapDesign, and
 * expects null when the folder has none. Both tests write into a temporary folder that each test
 * instance creates and Dispose deletes.
 */
using System.IO;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Graphics;

namespace NorlaRix.Tests;

public class DesignTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
    /// deletes recursively.
    /// </summary>
    private readonly string setPath = Directory.CreateTempSubdirectory("norlarix-design").FullName;

    public void Dispose() => Directory.Delete(setPath, true);

    /// <summary>
    /// The assertions below pin which of these entries must come back as a container, a sprite, a
    /// Colour4 value and a float value.
    /// </summary>
    private const string design_json = """
        {
          "BackgroundLayer": [
            {
              "Type": 3, "Name": "Group", "StartTime": 0, "EndTime": 4000, "DrawDepth": 1,
              "Keyframes": [ { "Transformation": 10, "AudioTime": 0, "Value": 1.0, "Easing": 0 } ],
              "Children": [
                {
                  "Type": 1, "StartTime": 500, "EndTime": 3000, "SpritePath": "cloud.png",
                  "Keyframes": [
                    { "Transformation": 11, "AudioTime": 500, "Value": [1.0, 0.0, 0.0, 1.0], "Easing": 0 },
                    { "Transformation": 11, "AudioTime": 1500, "Value": [0.0, 0.0, 1.0, 1.0], "Easing": 0 }
                  ]
                }
              ]
            }
          ],
          "ForegroundLayer": [],
          "LightingKeyframes": [ { "Transformation": 16, "AudioTime": 0, "Value": 0.5, "Easing": 0 } ]
        }
        """;

    [Fact]
    public void DesignFileIsReadChangedAndWrittenBack()
    {
        var file = Path.Combine(setPath, "Main.design.json");
        File.WriteAllText(file, design_json);

        // Read as ViewDesignEditor.SelectDesignTask reads a *.design.json.
        BeatmapDesign design;
        using (var streamReader = new FileInfo(file).OpenText())
        using (var reader = new JsonTextReader(streamReader))
            design = new JsonSerializer().Deserialize<BeatmapDesign>(reader)!;

        // Assert.Single together with IsType checks both the count and the concrete subclass that
        // the layer list was filled with.
        var group = Assert.IsType<DesignableContainer>(Assert.Single(design.BackgroundLayer));
        Assert.Equal("Group", group.ToString());
        var sprite = Assert.IsType<DesignableSprite>(Assert.Single(group.Children));
        Assert.Equal("cloud.png", sprite.SpritePath);
        // A keyframe Value is held as an object, so the four-number array has to come back as a
        // Colour4 rather than as a raw JSON array.
        Assert.IsType<Colour4>(sprite.Keyframes[0].Value);
        Assert.Equal(0.5f, Assert.IsType<float>(Assert.Single(design.LightingKeyframes).Value));

        // As EditorDesignComposeHierarchy.CreateDrawable adds a text to the foreground at 2000 ms.
        var text = new DesignableText { Text = "Sample Text" };
        text.StartTime = 2000;
        text.EndTime = 3000;
        text.Keyframes.AddRange([
            new DesignKeyframe { Transformation = DesignableTransformationType.Alpha, AudioTime = 2000, Value = 1f },
            new DesignKeyframe { Transformation = DesignableTransformationType.Width, AudioTime = 2000, Value = 100f },
            new DesignKeyframe { Transformation = DesignableTransformationType.Height, AudioTime = 2000, Value = 100f },
        ]);
        // The element is a text, so the Width keyframe is removed, leaving Alpha and Height; the
        // reread check at the end confirms that Width stays gone.
        if (text.Type == DesignableElementType.Text)
            text.Keyframes.RemoveAll(s => s.Transformation == DesignableTransformationType.Width);
        design.ForegroundLayer.Add(text);

        // As the keyframe inspector and the easing menu change a keyframe, and a script adds one.
        text.Keyframes.Add(new DesignKeyframe(DesignableTransformationType.Alpha, 2600, 0f, Easing.OutQuint));
        sprite.Keyframes[1].Value = new Colour4(0f, 1f, 0f, 0.5f);
        sprite.Keyframes[1].Easing = Easing.InOutQuad;

        // Written as Editor saves the design menu's current design.
        File.WriteAllText(file, JsonConvert.SerializeObject(design));
        // The design is reread from the written text, so the assertions below test the
        // serializer's output rather than the edited objects.
        var reread = JsonConvert.DeserializeObject<BeatmapDesign>(File.ReadAllText(file))!;

        var rereadText = Assert.IsType<DesignableText>(Assert.Single(reread.ForegroundLayer));
        Assert.Equal("Sample Text", rereadText.Text);
        Assert.Equal(DesignableElementType.Text, rereadText.Type);
        Assert.DoesNotContain(rereadText.Keyframes, k => k.Transformation == DesignableTransformationType.Width);
        // List order survives the round trip, so the last keyframe is the Alpha one added at 2600
        // ms with OutQuint.
        Assert.Equal(Easing.OutQuint, rereadText.Keyframes[^1].Easing);

        var rereadSprite = (DesignableSprite)((DesignableContainer)reread.BackgroundLayer[0]).Children[0];
        Assert.Equal(new Colour4(0f, 1f, 0f, 0.5f), rereadSprite.Keyframes[1].Value);
        Assert.Equal(Easing.InOutQuad, rereadSprite.Keyframes[1].Easing);

        // The values read back drive the board's keyframe processor as the edited ones did.
        var alpha = computeAlpha(rereadText.Keyframes, 2300);
        Assert.Equal(MathUtils.CalculateLerp(2000, 2600, 2300, 1f, 0f, Easing.OutQuint), alpha, 5);
    }

    [Fact]
    public void LegacyDesignIsConverted()
    {
        File.WriteAllText(Path.Combine(setPath, "old.ddb"), """
            [
              { "Type": "Sprite", "ID": 1, "Depth": 2, "Path": "star.png",
                "KeyFrames": [
                  { "Offset": 1000, "X": 10, "Y": 20, "Width": 50, "Height": 50, "ScaleX": 1, "ScaleY": 1, "CornerRadius": 0,
                    "BorderThickness": 0, "ShadowRadius": 0, "Alpha": 0, "Rotation": 0,
                    "Colour": { "R": 1, "G": 1, "B": 1, "A": 1 }, "BorderColour": { "R": 0, "G": 0, "B": 0, "A": 1 },
                    "ShadowColour": { "R": 0, "G": 0, "B": 0, "A": 1 }, "Easings": { "Alpha": 1 } },
                  { "Offset": 2000, "X": 10, "Y": 20, "Width": 50, "Height": 50, "ScaleX": 1, "ScaleY": 1, "CornerRadius": 0,
                    "BorderThickness": 0, "ShadowRadius": 0, "Alpha": 1, "Rotation": 90,
                    "Colour": { "R": 1, "G": 1, "B": 1, "A": 1 }, "BorderColour": { "R": 0, "G": 0, "B": 0, "A": 1 },
                    "ShadowColour": { "R": 0, "G": 0, "B": 0, "A": 1 }, "Easings": { "Alpha": 1 } }
                ] }
            ]
            """);

        // Only SetPath is filled in on the beatmap, because the converter is expected to look for
        // the legacy file in that folder.
        var design = EditorUtils.ReadAndConvertLegacyDesign(new Beatmap { Set = new BeatmapSet { SetPath = setPath } });

        var sprite = Assert.IsType<DesignableSprite>(Assert.Single(design!.BackgroundLayer));
        // The expected values match the two Offset values (1000 and 2000) as start and end, and
        // Depth 2 as the draw depth.
        Assert.Equal((1000d, 2000d, 2f), (sprite.StartTime, sprite.EndTime, sprite.DrawDepth));
        // The legacy Path is expected to come back under the ../sb folder relative to the set.
        Assert.Equal(Path.Combine("..", "sb", "star.png"), sprite.SpritePath);
        var alphaFrames = sprite.Keyframes.Where(k => k.Transformation == DesignableTransformationType.Alpha).ToList();
        // Each legacy keyframe's Alpha becomes its own Alpha keyframe, and the legacy easing entry
        // is expected to read as Easing.Out.
        Assert.Equal(new[] { 0f, 1f }, alphaFrames.Select(k => (float)k.Value));
        Assert.All(alphaFrames, k => Assert.Equal(Easing.Out, k.Easing));
        Assert.IsType<Colour4>(sprite.Keyframes.First(k => k.Transformation == DesignableTransformationType.Colour).Value);

        // An empty subfolder with no .ddb file must produce null rather than an empty design.
        Assert.Null(EditorUtils.ReadAndConvertLegacyDesign(new Beatmap { Set = new BeatmapSet { SetPath = Directory.CreateDirectory(Path.Combine(setPath, "no-legacy")).FullName } }));
    }

    /// <summary>
    /// Builds a processor that knows only an Alpha setter and gives it only the Alpha keyframes, so
    /// the other transformations never reach it. It then computes the state at the given time and
    /// returns the alpha it set.
    /// </summary>
    private static float computeAlpha(List<DesignKeyframe> keyframes, double time)
    {
        var state = new AlphaState();
        var processor = new DesignKeyframeProcessor<AlphaState>
        {
            { DesignableTransformationType.Alpha, (target, value) => target.Alpha = Convert.ToSingle(value) },
        };
        processor.SetKeyFrames(keyframes.Where(k => k.Transformation == DesignableTransformationType.Alpha).ToList());
        processor.ComputeStateFor(state, time);
        return state.Alpha;
    }

    /// <summary>
    /// A bare target object whose only field is written by the processor's Alpha setter.
    /// </summary>
    private class AlphaState
    {
        public float Alpha;
    }
}
