using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design.Components;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector.States;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;
using NorlaRix.Game.UI.Screens;
using Newtonsoft.Json;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;

namespace NorlaRix.Tests.Game;

/// <summary>
/// Designs and storyboards: made in the editor's Design tab, and played with the map.
/// </summary>
[Collection("Game")]
public class DesignBoardTests
{
    /// <summary>The drawables of a type under a drawable, through the children of its containers.</summary>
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

    private static void Click(GameRun run, Drawable drawable, Vector2 position)
    {
        var screen = drawable.ToScreenSpace(position);
        run.Send($"click {screen.X} {screen.Y}");
    }

    /// <summary>
    /// From the main menu into the editor's Design tab: a new design named Main, in the design menu's Compose
    /// view (not the editor's tab of that name), at 6000 ms (key 5 seeks to half the track).
    /// </summary>
    private static Editor NewDesign(GameRun run, string setPath)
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
        var editor = (Editor)run.CurrentScreen!;

        // A new design, named in the View tab.
        run.Send("key F4");
        Assert.True(run.WaitForText("text: New"));
        run.Send("click \"New\"");
        Assert.True(run.WaitForText("text: Name your design"));
        run.Send("click \"Name your design\"");
        run.Send("type Main");
        run.Send("click \"Ok\"");
        Assert.True(run.RunUntil(() => editor.DesignMenu.CurrentDesign != null));
        Assert.True(File.Exists(Path.Combine(setPath, "Main.design.json")));

        ClickView(run, editor, "Compose");
        run.Send("key 5");
        Assert.True(run.RunUntil(() => editor.AudioTime.Value == 6000));
        return editor;
    }

    private static void ClickView(GameRun run, Editor editor, string view)
    {
        var text = Find<osu.Framework.Graphics.Sprites.SpriteText>(editor.DesignMenu).First(t => t.Text == view);
        Click(run, text, text.DrawSize / 2);
    }

    /// <summary>The foreground's "+" (or a container row's) opens the menu of new elements; one is picked.</summary>
    private static void Create(GameRun run, Editor editor, string type, DesignHierarchyElement? row = null)
    {
        var foreground = Find<DesignHierarchyFolder>(editor.DesignMenu).Single(f => f.Layer == DesignLayer.Foreground && f.IsPresent);
        if (row == null)
            Click(run, foreground, new Vector2(foreground.DrawWidth - 75, 30));
        else
            Click(run, row, new Vector2(row.DrawWidth - 65, 20));
        Assert.True(run.WaitForText("text: Create a Designable Drawable"));
        run.Send($"click \"{type}\"");
    }

    [Fact]
    public void ABoxAddedInTheDesignTabMovesBetweenItsKeyframesAsTheMapPlaysAndIsSaved()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        var editor = NewDesign(run, setPath);

        // The foreground's "+" makes a box, shown for a second.
        Create(run, editor, "Box");
        var box = Assert.IsType<DesignableBox>(Assert.Single(editor.DesignMenu.CurrentDesign!.ForegroundLayer));
        Assert.Equal(6000, box.StartTime);
        Assert.Equal(7000, box.EndTime);

        // Selected in the hierarchy, the box shows in the inspector. It gets an X keyframe of 0 from the
        // inspector's keyframe mark (left of the X row), and a beat later (Control+Right) an X of 300 typed
        // in the row's box.
        run.Send("click \"Box\"");
        Assert.True(run.WaitForText("text: Box Setup"));
        Assert.Contains("text: Position", run.Screen());
        var xRow = Find<LinearStateRow>(editor.DesignMenu).Single(r => r.TransformationType == DesignableTransformationType.X && r.IsPresent);
        Click(run, xRow, new Vector2(15, xRow.DrawHeight / 2));
        run.Send("key Control+Right");
        Assert.True(run.RunUntil(() => editor.AudioTime.Value > 6000));
        double moved = editor.AudioTime.Value;
        Click(run, xRow, new Vector2(xRow.DrawWidth * (1 - 0.33f / 2) - 10, xRow.DrawHeight / 2));
        run.Send("key Control+A");
        run.Send("type 300");
        run.Send("key Enter");
        var xFrames = box.Keyframes.Where(k => k.Transformation == DesignableTransformationType.X).OrderBy(k => k.AudioTime).ToList();
        Assert.Equal(new[] { 6000d, moved }, xFrames.Select(k => k.AudioTime));
        Assert.Equal(new[] { 0f, 300f }, xFrames.Select(k => Convert.ToSingle(k.Value)));
        Assert.True(editor.DesignMenu.DesignChanged);

        // The view plays it, at a quarter of the speed (Shift+Q): from 6000 ms the box moves from 0 to 300,
        // and after 7000 ms it is gone.
        var shown = Find<DesignableBoxDrawable>(editor.DesignMenu.Engine.Foreground).Single();
        run.Send("key Shift+Q");
        run.Send("key 5");
        Assert.True(run.RunUntil(() => editor.AudioTime.Value == 6000 && shown.X == 0 && shown.Alpha == 1));
        run.Send("key Space");
        Assert.True(run.RunUntil(() => shown.X is > 0 and < 300));
        Assert.True(run.RunUntil(() => editor.AudioTime.Value > moved && shown.X == 300));
        Assert.True(run.RunUntil(() => editor.AudioTime.Value > 7000 && shown.Alpha == 0));
        run.Send("key Space");

        // Saved to the design file.
        run.Send("key Control+S");
        Assert.True(run.RunUntil(() => !editor.PendingChanges));
        var saved = JsonConvert.DeserializeObject<BeatmapDesign>(File.ReadAllText(Path.Combine(setPath, "Main.design.json")))!;
        var savedBox = Assert.IsType<DesignableBox>(Assert.Single(saved.ForegroundLayer));
        Assert.Equal(new[] { 0f, 300f }, savedBox.Keyframes.Where(k => k.Transformation == DesignableTransformationType.X).OrderBy(k => k.AudioTime).Select(k => Convert.ToSingle(k.Value)));
        Assert.Equal("Main.design.json", editor.WorkingMap.DesignboardFile);

        // The hierarchy's Scenery row (between the layers) selects the scenery: the inspector shows its lighting.
        var scenery = Find<DesignHierarchyElement>(editor.DesignMenu).Single(e => e.Target == null && e.IsPresent);
        Click(run, scenery, new Vector2(scenery.DrawWidth / 2, 20));
        Assert.Contains(Find<LinearStateRow>(editor.DesignMenu), r => r.TransformationType == DesignableTransformationType.SceneryGlow && r.IsPresent);
    }

    [Fact]
    public void AnElementInAContainerIsDeletedWithItsRowAndTheViewShowsNewElementsAtTheirSize()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        var editor = NewDesign(run, setPath);

        // A container in the foreground, and a box in it from the container row's "+".
        Create(run, editor, "Container");
        var container = Assert.IsType<DesignableContainer>(Assert.Single(editor.DesignMenu.CurrentDesign!.ForegroundLayer));
        Assert.True(run.RunUntil(() => Find<DesignHierarchyElement>(editor.DesignMenu).Any(e => e.Target?.Element == container && e.IsPresent)));
        var containerRow = Find<DesignHierarchyElement>(editor.DesignMenu).Single(e => e.Target?.Element == container && e.IsPresent);
        Create(run, editor, "Box", containerRow);
        var box = Assert.IsType<DesignableBox>(Assert.Single(container.Children));
        Assert.True(run.RunUntil(() => Find<DesignHierarchyElement>(editor.DesignMenu).Any(e => e.Target?.Element == box && e.IsPresent)));

        // Saved, and opened again: the View lists on screen the container and the box at the size their keyframes give, 100 by 100.
        run.Send("key Control+S");
        Assert.True(run.RunUntil(() => !editor.PendingChanges));
        run.Send("key Escape");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        Assert.True(run.WaitForText("text: Edit"));
        run.Send("click \"Edit\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Editor again && again != editor && again.IsLoaded));
        editor = (Editor)run.CurrentScreen!;
        run.Send("key F4");
        run.Send("key 5");
        Assert.True(run.RunUntil(() => Find<osu.Framework.Graphics.Sprites.SpriteText>(editor.DesignMenu).Count(t => t.Text == "0:0 (100x100)") == 2));
        Assert.True(run.WaitForText("text: 0:0 (100x100)"));

        ClickView(run, editor, "Compose");
        container = Assert.IsType<DesignableContainer>(Assert.Single(editor.DesignMenu.CurrentDesign!.ForegroundLayer));
        box = Assert.IsType<DesignableBox>(Assert.Single(container.Children));
        // A right-click on the box's row, Delete and Yes: its row and its place in the container go, the container's stay.
        var boxRow = Find<DesignHierarchyElement>(editor.DesignMenu).Single(e => e.Target?.Element == box && e.IsPresent);
        run.Host.Root.MoveMouseTo(boxRow.ToScreenSpace(new Vector2(boxRow.DrawWidth / 2, 20)));
        run.Host.Root.PressButton(osuTK.Input.MouseButton.Right);
        run.Host.Root.ReleaseButton(osuTK.Input.MouseButton.Right);
        Assert.True(run.WaitForText("text: Delete"));
        run.Send("click \"Delete\"");
        Assert.True(run.WaitForText("text: Yes"));
        run.Send("click \"Yes\"");
        Assert.True(run.RunUntil(() => !Find<DesignHierarchyElement>(editor.DesignMenu).Any(e => e.Target?.Element == box && e.IsPresent), 5));
        Assert.Contains(Find<DesignHierarchyElement>(editor.DesignMenu), e => e.Target?.Element == container && e.IsPresent);
        Assert.Empty(container.Children);
        Assert.Same(container, Assert.Single(editor.DesignMenu.CurrentDesign!.ForegroundLayer));
    }

    [Fact]
    public void AMapWithADesignPlaysItsElementsDuringARun()
    {
        // A box in the foreground from 1000 ms to 3000 ms, moving from X 0 to X 500.
        var design = new BeatmapDesign();
        var box = new DesignableBox { StartTime = 1000, EndTime = 3000 };
        box.Keyframes.AddRange([
            new DesignKeyframe(DesignableTransformationType.Alpha, 1000, 1f, Easing.None),
            new DesignKeyframe(DesignableTransformationType.X, 1000, 0f, Easing.None),
            new DesignKeyframe(DesignableTransformationType.X, 3000, 500f, Easing.None),
        ]);
        design.ForegroundLayer.Add(box);
        var chart = TestMaps.Chart(notes: 6);
        chart.DesignboardFile = "Main.design.json";
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
            File.WriteAllText(Path.Combine(TestMaps.CreateSet(gamePath, charts: chart), "Main.design.json"), JsonConvert.SerializeObject(design)));

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        Assert.True(run.WaitForText("text: Press any key to start"));
        run.Send("click 960 540");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player player && player.ForegroundDesignEngine?.IsLoaded == true));
        var player = (Player)run.CurrentScreen!;

        var shown = Assert.IsType<DesignableBoxDrawable>(Assert.Single(player.ForegroundDesignEngine.DesignChildren));
        Assert.True(run.RunUntil(() => player.AudioTime.Value is > 1000 and < 3000 && shown.Alpha == 1 && shown.X is > 0 and < 500));
        Assert.True(run.RunUntil(() => player.AudioTime.Value > 3000 && shown.Alpha == 0));
    }

    [Fact]
    public void AClickOnTheTimelineTrackNearItsEndMovesTheVisibleWindowThere()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        var editor = NewDesign(run, setPath);
        Create(run, editor, "Box");
        run.Send("click \"Box\"");
        var timeline = Find<DesignElementTimeline>(editor.DesignMenu).Single(t => t.IsPresent);
        var row = Find<DesignElementTimelineFrameContainer>(timeline).First();
        Assert.True(run.RunUntil(() => row.EndTime - row.StartTime == 1000));

        // The track's tail, dragged to the middle, shows the first half of the box's second.
        var track = (Drawable)typeof(DesignElementTimeline).GetProperty("SliderContainer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(timeline)!;
        run.Host.Root.MoveMouseTo(track.ToScreenSpace(new Vector2(track.DrawWidth - 5, track.DrawHeight / 2)));
        run.Host.Root.PressButton(osuTK.Input.MouseButton.Left);
        run.Host.Root.MoveMouseTo(track.ToScreenSpace(new Vector2(track.DrawWidth / 2, track.DrawHeight / 2)));
        run.Host.Root.MoveMouseTo(track.ToScreenSpace(new Vector2(track.DrawWidth / 2, track.DrawHeight / 2)));
        run.Host.Root.ReleaseButton(osuTK.Input.MouseButton.Left);
        Assert.True(run.RunUntil(() => row.StartTime == 6000 && Math.Abs(row.EndTime - 6500) < 1));

        // A click on the track near its end shows the second half, as wide as before.
        Click(run, track, new Vector2(track.DrawWidth * 0.97f, track.DrawHeight / 2));
        Assert.Equal(6500, row.StartTime, 1d);
        Assert.Equal(7000, row.EndTime, 1d);
    }

    [Fact]
    public void ArrowKeysOnARowWithoutKeyframesLeaveTheOpenKeyframeInspectorAsItIs()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setPath = TestMaps.CreateSet(gamePath));
        var editor = NewDesign(run, setPath);
        Create(run, editor, "Box");
        Create(run, editor, "Box");
        var boxes = editor.DesignMenu.CurrentDesign!.ForegroundLayer;
        Assert.Equal(2, boxes.Count);
        var compose = Find<ComposeDesignEditor>(editor.DesignMenu).Single();

        // The first box selected, a double-click on its X row in the timeline gives it an X keyframe and opens it in the keyframe inspector.
        var firstRow = Find<DesignHierarchyElement>(editor.DesignMenu).Single(e => e.Target?.Element == boxes[0] && e.IsPresent);
        Click(run, firstRow, new Vector2(firstRow.DrawWidth / 2, 20));
        var xRow = Find<DesignElementTimelineFrameContainer>(editor.DesignMenu).Single(r => r.IsPresent && Find<osu.Framework.Graphics.Sprites.SpriteText>(r).Any(t => t.Text == "X"));
        run.Host.Root.MoveMouseTo(xRow.ToScreenSpace(new Vector2(xRow.DrawWidth - 50, 15)));
        run.Host.Root.PressButton(osuTK.Input.MouseButton.Left);
        run.Host.Root.ReleaseButton(osuTK.Input.MouseButton.Left);
        run.Host.Root.PressButton(osuTK.Input.MouseButton.Left);
        run.Host.Root.ReleaseButton(osuTK.Input.MouseButton.Left);
        Assert.True(run.RunUntil(() => compose.KeyframeInspector is { IsAlive: true }));
        var frame = compose.KeyframeInspector.Keyframe;
        Assert.Contains(frame, boxes[0].Keyframes);
        Assert.Equal(DesignableTransformationType.X, frame.Transformation);

        // With the second box selected, whose X row has no keyframes, Down and Up leave the inspector on the first box's keyframe.
        var secondRow = Find<DesignHierarchyElement>(editor.DesignMenu).Single(e => e.Target?.Element == boxes[1] && e.IsPresent);
        Click(run, secondRow, new Vector2(secondRow.DrawWidth / 2, 20));
        run.Send("key Down");
        run.Send("key Up");
        Assert.Same(frame, compose.KeyframeInspector.Keyframe);
    }

    [Fact]
    public void ALegacyDesignPickedInTheViewTabIsStoredUnderItsImportedNameAndANameWithASlashIsRefused()
    {
        string setPath = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            setPath = TestMaps.CreateSet(gamePath);
            File.WriteAllText(Path.Combine(setPath, "old.ddb"), "[]");
        });
        var editor = NewDesign(run, setPath);
        ClickView(run, editor, "View");

        // A new design named a/b is refused with a message.
        run.Send("click \"New\"");
        Assert.True(run.WaitForText("text: Name your design"));
        run.Send("click \"Name your design\"");
        run.Send("type a/b");
        run.Send("click \"Ok\"");
        Assert.True(run.WaitForText("is not a valid file name"));
        Assert.False(Directory.Exists(Path.Combine(setPath, "a")));

        // The legacy design, picked from the list of designs, is written as a design file, which the map then names.
        run.Send("click \"Main.design.json\"");
        Assert.True(run.WaitForText("text: <Import Legacy>"));
        run.Send("click \"<Import Legacy>\"");
        Assert.True(run.RunUntil(() => File.Exists(Path.Combine(setPath, "Imported Legacy.design.json"))));
        Assert.Equal("Imported Legacy.design.json", editor.WorkingMap.DesignboardFile);
    }
}
