/*
 * Checks the game's plugin window end to end by writing real plugin assemblies to disk and driving
 * a game run through text commands. WritePlugin emits a class Main deriving from PluginBase.
 * OpenPluginWindow adds a Probe to reach the ModulesOverlay and opens the window from the taskbar.
 * Import drives the in-game file picker. The tests cover listing and enabling a plugin, its
 * play-start callback, refused imports, the grouping of enabled, disabled and rejected plugins
 * after a delete, and scrolling a long list.
 */
using System.Reflection;
using System.Reflection.Emit;
using NorlaRix.Common.Enums;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements;
using NorlaRix.Game.UI.Screens;
using NorlaRix.SDK;
using NorlaRix.SDK.Attributes;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Tests.Game;

/// <summary>
/// The xUnit collection keeps these tests from running in parallel with the other tests in the
/// "Game" collection.
/// </summary>
[Collection("Game")]
public class PluginTests
{
    /// <summary>
    /// A drawable added to the game only so injection fills Modules; Modules is read only after the
    /// probe reports IsLoaded.
    /// </summary>
    private class Probe : Drawable
    {
        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;
    }

    /// <summary>
    /// Writes a plugin as its author would ship it: an assembly whose class Main derives from
    /// PluginBase. OnEnable keeps the GameSdk it is handed, shows "Plugin enabled" through it and
    /// sets OnPlayStart to show "Play started"; a plugin that does not enable only returns false.
    /// </summary>
    private static void WritePlugin(string path, string name = "Test Plugin", bool enables = true)
    {
        // A persisted builder is used because the assembly must be saved as a .dll file; it takes
        // the core library from the one the tests run on.
        var assembly = new PersistedAssemblyBuilder(new AssemblyName("TestPlugin"), typeof(object).Assembly);
        var main = assembly.DefineDynamicModule("TestPlugin").DefineType("TestPlugin.Main", TypeAttributes.Public | TypeAttributes.Class, typeof(PluginBase));
        // The name attribute carries the text the plugin window lists, so tests find a plugin by
        // clicking that name.
        main.SetCustomAttribute(new CustomAttributeBuilder(typeof(PluginNameAttribute).GetConstructor([typeof(string)])!, [name]));
        // Main gets a public parameterless constructor that calls PluginBase's own.
        main.DefineDefaultConstructor(MethodAttributes.Public);
        // Holds the sdk handed to OnEnable, so that PlayStarted can use it later.
        var sdk = main.DefineField("sdk", typeof(GameSdkBase), FieldAttributes.Private);
        // ShowAlert is called with a string, a float and a NotificationType, in that stack order.
        var showAlert = typeof(GameSdkBase).GetMethod(nameof(GameSdkBase.ShowAlert))!;

        // PlayStarted is the emitted equivalent of sdk.ShowAlert("Play started", 5000f,
        // NotificationType.Info).
        var playStarted = main.DefineMethod("PlayStarted", MethodAttributes.Private, typeof(void), Type.EmptyTypes);
        var il = playStarted.GetILGenerator();
        // The instance is loaded first so that its sdk field becomes the target of the virtual
        // call.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, sdk);
        il.Emit(OpCodes.Ldstr, "Play started");
        il.Emit(OpCodes.Ldc_R4, 5000f);
        il.Emit(OpCodes.Ldc_I4, (int)NotificationType.Info);
        il.Emit(OpCodes.Callvirt, showAlert);
        il.Emit(OpCodes.Ret);

        // Public, virtual and hide-by-signature, with no new slot and the same name and signature
        // as PluginBase.OnEnable, so this method overrides it.
        var onEnable = main.DefineMethod(nameof(PluginBase.OnEnable), MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(bool), [typeof(GameSdkBase)]);
        il = onEnable.GetILGenerator();
        if (enables)
        {
            // Stores the incoming sdk argument in the field: this.sdk = sdk.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, sdk);
            // The sdk is pushed first as the target of the setter; then new Action(this,
            // &PlayStarted) is built from the instance and a function pointer and assigned to
            // OnPlayStart.
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, playStarted);
            il.Emit(OpCodes.Newobj, typeof(Action).GetConstructor([typeof(object), typeof(IntPtr)])!);
            il.Emit(OpCodes.Callvirt, typeof(GameSdkBase).GetProperty(nameof(GameSdkBase.OnPlayStart))!.SetMethod!);
            // Shows "Plugin enabled" through the sdk, which the tests wait for as proof that
            // OnEnable ran.
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, "Plugin enabled");
            il.Emit(OpCodes.Ldc_R4, 5000f);
            il.Emit(OpCodes.Ldc_I4, (int)NotificationType.Info);
            il.Emit(OpCodes.Callvirt, showAlert);
        }
        // Returns true, or false for a refusing plugin; the grouping test expects such a plugin
        // under Rejected.
        il.Emit(enables ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
        il.Emit(OpCodes.Ret);

        // The type must be completed before the assembly can be saved.
        main.CreateType();
        assembly.Save(path);
    }

    /// <summary>Waits for the main menu, then opens the plugin window from the taskbar.</summary>
    private static Probe OpenPluginWindow(GameRun run)
    {
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = new Probe();
        run.Game.Add(probe);
        // Modules is filled only once the probe has loaded.
        Assert.True(run.RunUntil(() => probe.IsLoaded));

        Assert.True(run.ShowTaskbar(probe.Modules));
        // Clicks the button at its screen-space centre; Invariant keeps a dot as the decimal
        // separator whatever the culture.
        var centre = probe.Modules.PluginWindowMenuButton.ScreenSpaceDrawQuad.Centre;
        run.Send(FormattableString.Invariant($"click {centre.X} {centre.Y}"));
        return probe;
    }

    /// <summary>
    /// What the window's import button calls: the in-game picker opens on the Plugins folder; the
    /// file is picked in the home folder, which is known by a file only it holds.
    /// </summary>
    private static void Import(GameRun run, Probe probe, string file, string fileOnlyInHome)
    {
        // Calls the window's install prompt directly instead of clicking its import button.
        probe.Modules.PluginWindow.PromptPluginInstall();
        Assert.True(run.WaitForText("text: Select"));
        // "User" leads the picker to the test's home folder. Waiting for a file that only that
        // folder holds tells its listing apart from the Plugins folder, which can hold a file of
        // the same name.
        run.Send("click \"User\"");
        Assert.True(run.WaitForText($"text: {fileOnlyInHome}"));
        run.Send($"click \"{file}\"");
        run.Send("click \"Select\"");
    }

    [Fact]
    public void PluginInThePluginsFolderIsListedEnabledAndToldWhenPlayStarts()
    {
        // The plugin is written into the game's Plugins folder through prepareGameFolder.
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            TestMaps.CreateSet(gamePath);
            Directory.CreateDirectory(Path.Combine(gamePath, "Plugins"));
            WritePlugin(Path.Combine(gamePath, "Plugins", "TestPlugin.dll"));
        });
        var probe = OpenPluginWindow(run);
        Assert.True(run.WaitForText("text: Test Plugin"));
        run.Send("click \"Test Plugin\"");
        Assert.True(run.WaitForText("text: Enable plugin"));
        run.Send("click \"Enable plugin\"");
        Assert.True(run.WaitForText("text: Plugin enabled"));
        Assert.True(run.WaitForText("text: Disable plugin"));

        run.Send("key Escape");
        run.Send("key F12");
        // A click at the centre of a 1920×1080 screen passes the start screen before "Play".
        run.Send("click 960 540");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        Assert.True(run.WaitForText("text: Play"));
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
        // The alert comes from the delegate the plugin assigned to OnPlayStart.
        Assert.True(run.WaitForText("text: Play started"));
    }

    [Fact]
    public void ImportPicksADllInTheInGamePickerAndInstallsIt()
    {
        using var run = new GameRun(firstRun: false);
        // The source file goes in the home folder that the picker's "User" entry opens.
        WritePlugin(Path.Combine(run.Folder, "TestPlugin.dll"));
        var probe = OpenPluginWindow(run);
        Import(run, probe, "TestPlugin.dll", "TestPlugin.dll");
        Assert.True(run.WaitForText("text: Test Plugin"));
        // Import moves the file: it ends in Plugins and is gone from where it was picked.
        Assert.True(File.Exists(Path.Combine(run.GamePath, "Plugins", "TestPlugin.dll")));
        Assert.False(File.Exists(Path.Combine(run.Folder, "TestPlugin.dll")));
    }

    [Fact]
    public void ImportRefusesATakenFileNameAndAFileThatIsNoPlugin()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            Directory.CreateDirectory(Path.Combine(gamePath, "Plugins"));
            WritePlugin(Path.Combine(gamePath, "Plugins", "TestPlugin.dll"));
        });
        WritePlugin(Path.Combine(run.Folder, "TestPlugin.dll"));
        // A .dll that holds only text, not an assembly.
        File.WriteAllText(Path.Combine(run.Folder, "NotAPlugin.dll"), "not a library");
        var probe = OpenPluginWindow(run);

        // The same file name already sits in Plugins, so this import must be refused and leave the
        // source in place.
        Import(run, probe, "TestPlugin.dll", "NotAPlugin.dll");
        Assert.True(run.WaitForText("already exists in the plugin folder"));
        Assert.True(File.Exists(Path.Combine(run.Folder, "TestPlugin.dll")));

        Import(run, probe, "NotAPlugin.dll", "NotAPlugin.dll");
        Assert.True(run.WaitForText("does not seems to be a plugin"));
        Assert.False(File.Exists(Path.Combine(run.GamePath, "Plugins", "NotAPlugin.dll")));
        Assert.True(File.Exists(Path.Combine(run.Folder, "NotAPlugin.dll")));
        // Trying to load the text file must leave the game running.
        Assert.False(run.Exited);
    }

    [Fact]
    public void EachPluginIsListedInOneGroupAndADeletedOneInNone()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            Directory.CreateDirectory(Path.Combine(gamePath, "Plugins"));
            WritePlugin(Path.Combine(gamePath, "Plugins", "TestPlugin.dll"));
            WritePlugin(Path.Combine(gamePath, "Plugins", "Refusing.dll"), "Refusing Plugin", enables: false);
        });
        var probe = OpenPluginWindow(run);
        var manage = probe.Modules.PluginWindow.ManagePlugins;
        // Names of the plugins listed in one category.
        string[] Listed(PluginCategory category) => category.PluginList.Select(e => e.Plugin.Name).ToArray();

        Assert.True(run.WaitForText("text: Refusing Plugin"));
        run.Send("click \"Refusing Plugin\"");
        Assert.True(run.WaitForText("text: Enable plugin"));
        run.Send("click \"Enable plugin\"");
        Assert.True(run.WaitForText("text: Plugin rejected"));
        // Only the plugin whose OnEnable returned false is listed as rejected; the other stays
        // disabled.
        Assert.Equal(["Refusing Plugin"], Listed(manage.RejectedCategory));
        Assert.Equal(["Test Plugin"], Listed(manage.DisabledCategory));

        run.Send("click \"Test Plugin\"");
        Assert.True(run.WaitForText("text: Enable plugin"));
        run.Send("click \"Enable plugin\"");
        Assert.True(run.WaitForText("text: Disable plugin"));
        // The delete button is found by the glyph of its icon, which is its text.
        run.Send($"click \"{FontAwesome.Solid.TrashAlt.Icon}\"");
        Assert.True(run.WaitForText("text: Yes"));
        run.Send("click \"Yes\"");
        // A deleted plugin is in no group, and the rejected one stays where it was.
        Assert.True(run.RunUntil(() => Listed(manage.EnabledCategory).Length == 0));
        Assert.Empty(Listed(manage.DisabledCategory));
        Assert.Equal(["Refusing Plugin"], Listed(manage.RejectedCategory));
    }

    [Fact]
    public void ListLongerThanThePanelScrolls()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            Directory.CreateDirectory(Path.Combine(gamePath, "Plugins"));
            // Twelve plugins are more than the left panel shows at once.
            for (int i = 1; i <= 12; i++)
                WritePlugin(Path.Combine(gamePath, "Plugins", $"Plugin{i}.dll"), $"Plugin {i}");
        });
        var probe = OpenPluginWindow(run);
        var manage = probe.Modules.PluginWindow.ManagePlugins;
        // Scrolling is tried only after all twelve are listed.
        Assert.True(run.RunUntil(() => manage.DisabledCategory.PluginList.Count == 12));

        // The list's top before scrolling; scrolling over the panel's centre must move it up.
        float top = manage.DisabledCategory.ScreenSpaceDrawQuad.TopLeft.Y;
        var centre = manage.LeftPanel.ScreenSpaceDrawQuad.Centre;
        run.Send(FormattableString.Invariant($"move {centre.X} {centre.Y}"));
        run.Send("scroll -3");
        Assert.True(run.RunUntil(() => manage.DisabledCategory.ScreenSpaceDrawQuad.TopLeft.Y < top, 5));
    }
}
