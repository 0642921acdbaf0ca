/*
 * Checks the beatmap code through its public entry points. The legacy text parser must read
 * headers, notes and timed events from a fixture file and reject malformed lines. A V1 map's
 * events must survive a JSON round trip into CommonBeatmap as their own kinds. The difficulty
 * calculator must rate a generated dense map above a sparse one. The tests share no state, and
 * only the last one uses the MapWithNotes helper.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Old.Parsers;
using NorlaRix.Performance.Difficulty;
using Newtonsoft.Json;
using System.Reflection;
using OldBeatmap = NorlaRix.Common.Beatmaps.Old.CommonBeatmap;

namespace NorlaRix.Tests;

public class BeatmapTests
{
    [Fact]
    public void LegacyMapParsesHeadersNotesAndEvents()
    {
        // The path is relative to the working directory, so the fixture must be copied to Data in
        // the test output.
        var map = BeatmapParser.Deserialize<OldBeatmap>(File.ReadAllText("Data/legacy.dd"));

        Assert.Equal("Tutorial Song", map.General.Title);
        Assert.Equal("Easy", map.General.DiffName);
        Assert.Equal(12000, map.Metadata.Preview);
        Assert.Equal(7, map.Metadata.BeatmapsetID);
        Assert.Equal(2.5f, map.Difficulty.Sensivity);
        Assert.Equal(2, map.HitObjects.Count);
        Assert.Equal(NotePosition.Bottom, map.HitObjects[1].Position);
        Assert.Equal(400, map.HitObjects[1].Length);
        Assert.Equal(120, map.GetBPMAt(1000));
        Assert.True(map.IsFeverAt(1000));
        // Together these pin the fixture's speed change to take effect after 900 and by 1000.
        Assert.Equal(1.25f, map.GetSpeedMultiplierAt(1000));
        Assert.Equal(1, map.GetSpeedMultiplierAt(900));
    }

    [Fact]
    public void LegacyMalformedLinesAreRejected()
    {
        // A header line without a colon throws this exception directly, since Assert.Throws
        // demands the exact type and does not accept it wrapped, unlike the note and event lines
        // below.
        Assert.Throws<InvalidOperationException>(() => BeatmapParser.Deserialize<OldBeatmap>("[General]\nTitle without colon"));
        // Note and event lines are parsed in the property setters, so reflection wraps their error.
        var note = Assert.Throws<TargetInvocationException>(() => BeatmapParser.Deserialize<OldBeatmap>("[HitObjects]\n1000,0,0,0,0"));
        Assert.IsType<InvalidOperationException>(note.InnerException);
        var fever = Assert.Throws<TargetInvocationException>(() => BeatmapParser.Deserialize<OldBeatmap>("[Events]\n0,800,2"));
        Assert.IsType<InvalidOperationException>(fever.InnerException);
    }

    [Fact]
    public void V1EventsRoundTripAsTheirKinds()
    {
        var map = new V1CommonBeatmap { Title = "t" };
        map.Events.Add(new BPMChange { StartTime = 0, BPM = 150, BeatDivisor = 4 });
        map.Events.Add(new Fever { StartTime = 1000, State = true });
        map.Events.Add(new SpeedChange { StartTime = 2000, Speed = 0.5f });

        // The map is written as V1CommonBeatmap and read back as CommonBeatmap, so each event's
        // kind must be restored from the JSON itself for the typed getters below to find it.
        var back = JsonConvert.DeserializeObject<CommonBeatmap>(JsonConvert.SerializeObject(map))!;

        // Assert.Equal compares the lists item by item, and the deserialized events are new
        // objects, so the event types must compare by value for this to pass.
        Assert.Equal(map.Events, back.Events);
        Assert.Equal(4, back.GetBPMChanges().Single().BeatDivisor);
        Assert.True(back.GetFevers().Single().State);
        Assert.Equal(0.5f, back.GetSpeedChanges().Single().Speed);
    }

    /// <summary>
    /// Builds count notes spacing apart, alternating positions 0 and 1, all at speed 1; for example
    /// (20, 500) puts notes at 0, 500, … 9500.
    /// </summary>
    private static CommonBeatmap MapWithNotes(int count, int spacing)
    {
        var map = new CommonBeatmap();
        for (int i = 0; i < count; i++)
            map.HitObjects.Add(new HitObject { StartTime = i * spacing, Position = (NotePosition)(i % 2), Speed = 1 });
        return map;
    }

    [Fact]
    public void DenserMapRatesHigher()
    {
        var calculator = new DifficultyCalculator();
        var sparse = calculator.CalculateDifficulty(MapWithNotes(20, 500));
        // Both maps cover about the same span (0 to 9500 against 0 to 9875), so the dense one
        // differs mainly in having four times the notes per unit of time.
        var dense = calculator.CalculateDifficulty(MapWithNotes(80, 125));

        Assert.True(dense.Difficulty > sparse.Difficulty);
        // This pins the strain list length for this map, so changing how strains are sectioned
        // breaks this assertion.
        Assert.Equal(60, dense.Strain.Count);
    }
}
