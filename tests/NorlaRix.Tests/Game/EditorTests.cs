using System.Globalization;
using System.IO.Compression;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Editor.Compose.Components;
using NorlaRix.Game.UI.Elements.Editor.Timing.Components;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.UI.Screens;
using Newtonsoft.Json;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;

namespace NorlaRix.Tests.Game;

/// <summary>
/// The editor, entered from the main menu's Edit: new maps and difficulties, composing, timing, and the Files menu.
/// </summary>
[Collection("Game")]
public class EditorTests
{
    /// <summary>Main menu, Edit (E), the set's difficulty, then the Edit button.</summary>
    private static Editor OpenEditor(GameRun run)
    {
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        Assert.True(run.WaitForText("text: Press any key to start"));
        run.Send("key E");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        Assert.True(run.WaitForText("text: Edit"));
        run.Send("click \"Edit\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor editor && editor.IsLoaded));
        return (Editor)run.CurrentScreen!;
    }

    /// <summary>The drawables of a type in a drawable and everything it holds.</summary>
    private static IEnumerable<T> Find<T>(Drawable drawable)
    {
        if (drawable is T found)
            yield return found;
        if (drawable is CompositeDrawable composite)
        {
            var children = (IReadOnlyList<Drawable>)typeof(CompositeDrawable).GetProperty("InternalChildren", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(composite)!;
            foreach (var child in children.SelectMany(Find<T>))
                yield return child;
        }
    }

    private static void Click(GameRun run, Vector2 position) => run.Send($"click {position.X} {position.Y}");

    [Fact]
    public void NewMapFromAnAudioFilePickedInTheGamesFilePicker()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        // The picker opens in the music folder.
        Directory.CreateDirectory(Path.Combine(run.Folder, "Music"));
        File.WriteAllBytes(Path.Combine(run.Folder, "Music", "My Song.wav"), TestMaps.SilentWav(10));

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        Assert.True(run.WaitForText("text: Press any key to start"));
        run.Send("key E");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: Create new map"));
        // The screen slides in; the button is clicked once it has come to rest.
        run.RunFor(1000);
        run.Send("click \"Create new map\"");
        Assert.True(run.WaitForText("text: My Song.wav"));
        run.Send("click \"My Song.wav\"");
        run.Send("click \"Select\"");

        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor editor && editor.IsLoaded));
        var newMap = (Editor)run.CurrentScreen!;
        string setPath = Path.Combine(run.GamePath, "Maps", "My Song");
        Assert.Equal(setPath, newMap.WorkingMap.Set.SetPath);
        Assert.Equal("My Song.wav", newMap.WorkingMap.AudioFile);
        Assert.Equal(File.ReadAllBytes(Path.Combine(run.Folder, "Music", "My Song.wav")), File.ReadAllBytes(Path.Combine(setPath, "My Song.wav")));
        var defaultDiff = JsonConvert.DeserializeObject<CommonBeatmap>(File.ReadAllText(Path.Combine(setPath, "default diff.map.json")))!;
        Assert.Equal("My Song.wav", defaultDiff.AudioFile);
        Assert.Equal("Guest", defaultDiff.Creator);
    }

    [Fact]
    public void NewDifficultyOfTheSelectedMapOpensInTheEditor()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        Assert.True(run.WaitForText("text: Press any key to start"));
        run.Send("key E");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        Assert.True(run.WaitForText("text: New"));
        run.Send("click \"New\"");

        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor editor && editor.IsLoaded));
        var editor = (Editor)run.CurrentScreen!;
        Assert.Equal(Path.Combine(setPath, "new diff.map.json"), Path.Combine(editor.WorkingMap.Set.SetPath, editor.WorkingMap.File));
        Assert.Empty(editor.WorkingMap.HitObjects);
        Assert.Equal(2, editor.WorkingMap.Set.Beatmaps.Count);
        // The new difficulty takes the set's metadata and its own copy of the timing.
        var newDiff = JsonConvert.DeserializeObject<CommonBeatmap>(File.ReadAllText(Path.Combine(setPath, "new diff.map.json")))!;
        Assert.Equal(("Song", "Band", "audio.wav"), (newDiff.Title, newDiff.Artist, newDiff.AudioFile));
        Assert.Equal(120, Assert.Single(newDiff.GetBPMChanges()).BPM);

        // A second new difficulty gets a file of its own.
        run.Send("key Escape");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: New"));
        run.Send("click \"New\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor second && second != editor && second.IsLoaded));
        Assert.True(File.Exists(Path.Combine(setPath, "new diff (1).map.json")));
        Assert.True(File.Exists(Path.Combine(setPath, "new diff.map.json")));
        Assert.Equal(3, ((Editor)run.CurrentScreen!).WorkingMap.Set.Beatmaps.Count);

        // Saved without a difficulty name, two new difficulties still keep a file each.
        var second = (Editor)run.CurrentScreen!;
        run.Send("key Control+S");
        run.Send("key Escape");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: New"));
        run.Send("click \"New\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor third && third != second && third.IsLoaded));
        run.Send("key Control+S");
        Assert.True(File.Exists(Path.Combine(setPath, "Band - Song [].map.json")));
        Assert.True(File.Exists(Path.Combine(setPath, "Band - Song [] (1).map.json")));
    }

    [Fact]
    public void ComposeBookmarksPlacesANoteGivesItAHitsoundAndUndoesAndRedoes()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        var editor = OpenEditor(run);
        run.Send("key F3");
        Assert.Equal(NorlaRix.Game.Enums.Editor.EditorScreens.Compose, editor.CurrentScreen);

        // Home seeks to 0, D steps one quarter beat (125 ms at 120 BPM), B bookmarks the time.
        run.Send("key Home");
        run.Send("key D");
        Assert.True(run.RunUntil(() => editor.AudioTime.Value == 125));
        run.Send("key B");
        Assert.Equal(new[] { 125 }, editor.WorkingMap.Bookmarks);
        Assert.True(editor.PendingChanges);

        // C switches to composing; a click 100 px right of the upper-left track's middle is
        // 300 ms later (zoom 3), snapped to the quarter beat at 375 ms.
        run.Send("key C");
        var track = Find<EditorTrack>(editor.ComposeMenu).Single(t => t.NoteDirection == NoteDirection.Left && t.NotePosition == NotePosition.Top);
        Click(run, track.ScreenSpaceDrawQuad.Centre + new Vector2(100, 0));
        var note = Assert.Single(editor.WorkingMap.HitObjects, h => h.StartTime == 375);
        Assert.Equal((NotePosition.Top, NoteDirection.Left, NoteType.Normal), (note.Position, note.Direction, note.Type));
        Assert.Equal(17, editor.WorkingMap.HitObjects.Count);
        Assert.True(run.WaitForText("text: Editor*"));

        // S goes back to selecting; a click on the note selects it and W gives it the snare.
        run.Send("key S");
        Click(run, Find<ShortNoteEditorSprite>(track).Single(n => n.HitObject == note).ScreenSpaceDrawQuad.Centre);
        run.Send("key W");
        Assert.Equal(NoteHitSound.Snare, note.StartHitSound);

        // Undo steps back through the snare, then the note; the bookmark made before stays.
        run.Send("key Control+Z");
        Assert.Equal(NoteHitSound.Normal, Assert.Single(editor.WorkingMap.HitObjects, h => h.StartTime == 375).StartHitSound);
        run.Send("key Control+Z");
        Assert.DoesNotContain(editor.WorkingMap.HitObjects, h => h.StartTime == 375);
        Assert.Equal(16, editor.WorkingMap.HitObjects.Count);
        Assert.Equal(new[] { 125 }, editor.WorkingMap.Bookmarks);

        // Redo brings both back.
        run.Send("key Control+Y");
        run.Send("key Control+Y");
        Assert.Equal(NoteHitSound.Snare, Assert.Single(editor.WorkingMap.HitObjects, h => h.StartTime == 375).StartHitSound);
    }

    [Fact]
    public void SelectingNotesLeavesThemAsTheyAreAndDeletingOneIsAnUnsavedChange()
    {
        // The second note is a clap at half volume, the others normal notes at volume 0.
        var chart = TestMaps.Chart();
        (chart.HitObjects[1].StartHitSound, chart.HitObjects[1].StartHitSoundVolume) = (NoteHitSound.Clap, 0.5f);
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath, charts: chart));
        var editor = OpenEditor(run);
        run.Send("key F3");
        var notes = Find<ShortNoteEditorSprite>(editor.ComposeMenu).ToDictionary(n => n.HitObject.StartTime);

        // A click selects the first note, Shift+click adds the clap: the values are shown, not written back.
        Click(run, notes[1000].ScreenSpaceDrawQuad.Centre);
        run.Host.Root.PressKey(osuTK.Input.Key.ShiftLeft);
        Click(run, notes[1500].ScreenSpaceDrawQuad.Centre);
        run.Host.Root.ReleaseKey(osuTK.Input.Key.ShiftLeft);
        Assert.Equal((NoteHitSound.Clap, 0.5f), (notes[1500].HitObject.StartHitSound, notes[1500].HitObject.StartHitSoundVolume));
        Assert.Equal(0, notes[1000].HitObject.StartHitSoundVolume);
        Assert.False(editor.PendingChanges);

        // Delete removes a selected note; it is an unsaved change, and saving writes the map without it.
        Click(run, notes[2000].ScreenSpaceDrawQuad.Centre);
        run.Send("key Delete");
        Assert.DoesNotContain(editor.WorkingMap.HitObjects, h => h.StartTime == 2000);
        Assert.True(run.WaitForText("text: Editor*"));
        run.Send("key Escape");
        Assert.True(run.WaitForText("text: You have unsaved changes, do you want to exit without saving ?"));
        run.Send("click \"No\"");
        run.Send("key Control+S");
        Assert.True(run.RunUntil(() => !editor.PendingChanges));
        var saved = JsonConvert.DeserializeObject<CommonBeatmap>(File.ReadAllText(Path.Combine(setPath, "Band - Song [Hard].map.json")))!;
        Assert.Equal(15, saved.HitObjects.Count);
        Assert.DoesNotContain(saved.HitObjects, h => h.StartTime == 2000);
        Assert.Equal(NoteHitSound.Clap, saved.HitObjects.Single(h => h.StartTime == 1500).StartHitSound);
    }

    [Fact]
    public void UpStepsASelectedNotesVelocityBoxByOneUnderACommaDecimalCulture()
    {
        var chart = TestMaps.Chart();
        chart.HitObjects[0].Speed = 1.5f;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath, charts: chart));
        var editor = OpenEditor(run);
        run.Send("key F3");
        var note = Find<ShortNoteEditorSprite>(editor.ComposeMenu).Single(n => n.HitObject.StartTime == 1000);
        Click(run, note.ScreenSpaceDrawQuad.Centre);
        var velocity = Find<NorlaRixTextBox>(editor.ComposeMenu).Single(b => b.Text == "1.5");
        Click(run, velocity.ScreenSpaceDrawQuad.Centre);

        // Up steps the focused box by one, under a culture that writes "2,5"; Enter commits it.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            run.Send("key Up");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        run.Send("key Enter");
        Assert.Equal(2.5f, note.HitObject.Speed);
    }

    [Fact]
    public void ControlASelectsEveryNoteInCompose()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        var editor = OpenEditor(run);
        run.Send("key F3");

        run.Send("key Control+A");
        Assert.Equal(16, editor.ComposeMenu.SelectedNotes.Count);
    }

    [Fact]
    public void TimingAddsAndEditsBpmFeverAndSpeedPoints()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        var editor = OpenEditor(run);
        run.Send("key F2");

        // Number keys seek to tenths of the 12 s track.
        run.Send("key 5");
        Assert.True(run.RunUntil(() => editor.AudioTime.Value == 6000));
        run.Send("click \"New BPM\"");
        var bpm = Assert.Single(editor.WorkingMap.Events.OfType<BPMChange>(), e => e.StartTime == 6000);
        Assert.Equal(120, bpm.BPM);

        run.Send("key 7");
        Assert.True(run.RunUntil(() => Math.Abs(editor.AudioTime.Value - 8400) < 1));
        run.Send("click \"New Fever\"");
        var fever = Assert.Single(editor.WorkingMap.Events.OfType<Fever>());
        Assert.Equal(8400, fever.StartTime);
        Assert.False(fever.State);
        // The fever's switch sits in the event panel, left of its "Fever" label.
        var feverSwitch = Find<ToggleSwitch>(editor.TimingMenu).Single(t => t.X == 25 && t.Y == 190);
        Click(run, feverSwitch.ScreenSpaceDrawQuad.Centre);
        Assert.True(fever.State);

        run.Send("key 8");
        Assert.True(run.RunUntil(() => Math.Abs(editor.AudioTime.Value - 9600) < 1));
        run.Send("click \"New Speed\"");
        var speed = Assert.Single(editor.WorkingMap.Events.OfType<SpeedChange>());
        Assert.Equal(9600, speed.StartTime);
        Click(run, Find<NorlaRixTextBox>(editor.TimingMenu).Single(t => t.Text == "1").ScreenSpaceDrawQuad.Centre);
        run.Send("key Control+A");
        run.Send("type 1.5");
        run.Send("key Enter");
        Assert.Equal(1.5f, speed.Speed);

        // Back on the BPM point (its row in the list), a BPM of 0 is refused and 150 is taken.
        Click(run, Find<EventContainer>(editor.TimingMenu).Single(e => e.Event == bpm).ScreenSpaceDrawQuad.Centre);
        var bpmBox = Find<PairTextBox>(editor.TimingMenu).Single(p => p.Text == "120").TextBox;
        Click(run, bpmBox.ScreenSpaceDrawQuad.Centre);
        run.Send("key Control+A");
        run.Send("type 0");
        run.Send("key Enter");
        Assert.Equal(120, bpm.BPM);
        Assert.True(run.WaitForText("text: BPM must be a positive number"));
        Click(run, bpmBox.ScreenSpaceDrawQuad.Centre);
        run.Send("key Control+A");
        run.Send("type 150");
        run.Send("key Enter");
        Assert.Equal(150, bpm.BPM);

        // At 1 BPM, the -1 button is refused as a typed 0 is.
        Click(run, bpmBox.ScreenSpaceDrawQuad.Centre);
        run.Send("key Control+A");
        run.Send("type 1");
        run.Send("key Enter");
        run.Send("click \"-1 BPM\"");
        Assert.Equal(1, bpm.BPM);

        Assert.Equal(new[] { 0, 6000, 8400, 9600 }, editor.WorkingMap.Events.Select(e => e.StartTime));
        Assert.True(editor.PendingChanges);
    }

    [Fact]
    public void FilesMenuSavesAndExportsTheTestButtonPlaysAndExitAsksAboutUnsavedChanges()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        var editor = OpenEditor(run);
        run.Send("key F2");
        run.Send("click \"New Fever\"");
        Assert.True(editor.PendingChanges);

        run.Send("click \"Files\"");
        Assert.True(run.WaitForText("text: Save"));
        run.Send("click \"Save\"");
        Assert.False(editor.PendingChanges);
        string saved = Path.Combine(setPath, "Band - Song [Hard].map.json");
        Assert.False(File.Exists(Path.Combine(setPath, "Hard.map.json")));
        string json = File.ReadAllText(saved);
        Assert.Contains("\n  ", json);
        Assert.Single(JsonConvert.DeserializeObject<CommonBeatmap>(json)!.GetFevers());
        Assert.Equal(editor.OriginalMap.BeatmapMD5, NorlaRix.Game.Utils.CryptographyUtils.GetFileMD5Hash(saved));

        // The export then opens its folder with the system's opener; with no opener on the PATH no
        // file manager opens during the test (the game shows the failure as a message).
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", run.Folder);
        try
        {
            run.Send("click \"Files\"");
            Assert.True(run.WaitForText("text: Export Map"));
            run.Send("click \"Export Map\"");
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        string export = Assert.Single(Directory.GetFiles(Path.Combine(run.GamePath, "Exports"), "Band - Song [mapper] (*).ddz"));
        using (var archive = ZipFile.OpenRead(export))
            Assert.Equal(new[] { "Band - Song [Hard].map.json", "audio.wav" }, archive.Entries.Select(e => e.FullName).Order(StringComparer.Ordinal));

        // With an unsaved change Escape asks first; "No" stays in the editor.
        run.Send("click \"New Speed\"");
        run.Send("key Escape");
        Assert.True(run.WaitForText("text: You have unsaved changes, do you want to exit without saving ?"));
        run.Send("click \"No\"");
        Assert.True(run.RunUntil(() => !run.Screen().Contains("unsaved changes"), 5));
        Assert.Same(editor, run.CurrentScreen);

        // The newest message sits at the top right, over the Test button, until it goes.
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: An error occurred trying to start process")));

        // Test saves, then plays the map.
        run.Send("click \"Test\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
        Assert.False(editor.PendingChanges);
        Assert.Single(JsonConvert.DeserializeObject<CommonBeatmap>(File.ReadAllText(saved))!.GetSpeedChanges());
    }
}
