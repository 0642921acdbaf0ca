/*
 * Drives the desktop game through GameRun's window commands to check the setup wizard, the main
 * menu and its music, the mod menu, the language, volume and offset settings, and the taskbar's
 * music module. Most tests start from UnlockedMenu, which fills a fresh game folder with generated
 * sets, waits for the locked main menu, adds a Probe and presses Space. The Probe then hands the
 * tests the game's injected audio, map, taskbar and config objects, so they can assert on state as
 * well as on the printed screen. Controls that show a label are clicked by their text. Textless
 * drawables go through ClickOn instead.
 */
using NorlaRix.Common.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using AudioManager = NorlaRix.Game.Managers.AudioManager;

namespace NorlaRix.Tests.Game;

/// <summary>
/// The setup wizard, the main menu and its music, the mod menu, the language, the volume and offset, and the music module.
/// </summary>
[Collection("Game")]
public class MenuTests : IDisposable
{
    /// <summary>
    /// Added to the game to reach what it caches for injection.
    /// </summary>
    private class Probe : Drawable
    {
        /// <summary>
        /// Each [Resolved] property is filled from the game's dependency cache when the probe
        /// loads, so none may be read before AddProbe's wait on IsLoaded has returned.
        /// </summary>
        [Resolved]
        public AudioManager Audio { get; private set; } = null!;

        [Resolved]
        public MapManager Maps { get; private set; } = null!;

        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;

        [Resolved]
        public FrameworkConfigManager FrameworkConfig { get; private set; } = null!;

        [Resolved]
        public GameConfigManager GameConfig { get; private set; } = null!;
    }

    // The menu's lock is static: each game of this process starts, as the program does, locked.
    public MenuTests() => MainMenu.Locked = true;

    /// <summary>
    /// Resetting the lock after each test as well means a test that unlocked the menu leaves
    /// nothing unlocked for the next game started in this process.
    /// </summary>
    public void Dispose() => MainMenu.Locked = true;

    private static Probe AddProbe(GameRun run)
    {
        // A new probe per call: each test's game gets its own, added at the game's root so it can
        // resolve everything the game caches.
        var probe = new Probe();
        run.Game.Add(probe);
        // The wait matters because the injected properties stay null until load; reading them
        // earlier would give nulls.
        Assert.True(run.RunUntil(() => probe.IsLoaded));
        return probe;
    }

    /// <summary>Clicks a drawable that shows no text, once the mouse over it reaches it (a passing notification can cover it).</summary>
    private static void ClickOn(GameRun run, Drawable drawable, float across = 0.5f)
    {
        // The point is taken along the top edge at the given fraction and at the centre's height.
        // For a quad spanning X 100 to 300, across 0.75 gives 100 + 200 × 0.75 = 250.
        var quad = drawable.ScreenSpaceDrawQuad;
        // Invariant formatting keeps the decimal point a '.', so the window command reads the same
        // coordinates under any current culture.
        string at = FormattableString.Invariant($"{quad.TopLeft.X + (quad.TopRight.X - quad.TopLeft.X) * across} {quad.Centre.Y}");
        run.Send($"move {at}");
        // Moving first and waiting for IsHovered makes sure the drawable, not something drawn over
        // it, takes the following click.
        Assert.True(run.RunUntil(() => drawable.IsHovered));
        run.Send($"click {at}");
    }

    /// <summary>A game with one set of two minutes (or more, the titles given), started at the unlocked main menu.</summary>
    private static (GameRun Run, Probe Probe) UnlockedMenu(params string[] titles)
    {
        // With no titles, one two-minute set is made with the helper's default names. Otherwise
        // one two-minute set per title is made, in a folder "Band - {title}", whose chart carries
        // that title.
        var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            if (titles.Length == 0)
                TestMaps.CreateSet(gamePath, seconds: 120);
            foreach (string title in titles)
            {
                var chart = TestMaps.Chart();
                chart.Title = title;
                TestMaps.CreateSet(gamePath, $"Band - {title}", 120, chart);
            }
        });

        // On success the caller owns the run and disposes it. Here a failed step disposes it
        // first, restoring HOME and the current directory, then rethrows the assertion.
        try
        {
            Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
            var probe = AddProbe(run);
            Assert.True(run.WaitForText("text: Press any key to start"));
            // Space stands for the "any key" that leaves the start screen and shows the Play
            // button.
            run.Send("key Space");
            Assert.True(run.WaitForText("text: Play"));
            // The taskbar shows with the menu.
            Assert.True(run.WaitForTaskbarLayout(probe.Modules));
            return (run, probe);
        }
        catch
        {
            run.Dispose();
            throw;
        }
    }

    [Fact]
    public void SetupWizardKeepsEnglishAndStepsThroughToTheMainMenu()
    {
        // With firstRun left true no game.ini is written beforehand, so the game opens on the
        // screen that offers Proceed before the setup wizard.
        using var run = new GameRun();
        Assert.True(run.WaitForText("text: Proceed"));
        run.Send("click \"Proceed\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SetupScreen));
        var probe = AddProbe(run);
        var setup = (SetupScreen)run.CurrentScreen!;

        Assert.True(run.WaitForText("text: English (Great Britain)"));
        Assert.DoesNotContain("text: Previous", run.Screen());

        // The build embeds no translation, so French is refused and English stays.
        run.Send("click \"English (Great Britain)\"");
        run.Send("click \"Français\"");
        Assert.True(run.WaitForText("text: Language not available"));
        Assert.Equal("EN_GB", probe.FrameworkConfig.Get<string>(FrameworkSetting.Locale));

        // Starting at index 0, Length − 1 clicks reach the last step. With five steps, four clicks
        // leave Index at 4, where Finish replaces Skip Setup.
        for (int step = 1; step < setup.Workflow.Length; step++)
            run.Send("click \"Next\"");
        Assert.Equal(setup.Workflow.Length - 1, setup.Index);
        Assert.True(run.WaitForText("text: Finish"));
        Assert.DoesNotContain("text: Skip Setup", run.Screen());

        // One step back from the last brings Skip Setup back, which shows that only the final step
        // hides it.
        run.Send("click \"Previous\"");
        Assert.Equal(setup.Workflow.Length - 2, setup.Index);
        Assert.True(run.WaitForText("text: Skip Setup"));

        run.Send("click \"Next\"");
        run.Send("click \"Finish\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
    }

    [Fact]
    public void ALanguageSwitchChangesTheWrappedTextsToo()
    {
        using var run = new GameRun();
        Assert.True(run.WaitForText("text: Proceed"));
        run.Send("click \"Proceed\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SetupScreen));
        var probe = AddProbe(run);
        const string greeting = "text: Welcome to NorlaRix ! This screen is here to help you setup the game. First of all. Select your language";
        Assert.True(run.WaitForText(greeting));

        // The Debug language (offered by debug builds only) shows each text's key; the wrapped greeting follows it, and back.
        probe.FrameworkConfig.SetValue(FrameworkSetting.Locale, "DEBUG");
        // Once the locale changes, the greeting is expected to show its key. Switching back must
        // restore the full wrapped sentence.
        Assert.True(run.WaitForText("text: SetupStrings:ChooseLanguage"));
        probe.FrameworkConfig.SetValue(FrameworkSetting.Locale, "EN_GB");
        Assert.True(run.WaitForText(greeting));
    }

    [Fact]
    public void MainMenuPlaysASetAndItsButtonsOpenSongSelectionTheEditorAndExit()
    {
        var (run, probe) = UnlockedMenu();
        // Deconstructing first and then binding the run to a discard in a using declaration
        // disposes it when the test ends.
        using var _ = run;

        Assert.True(run.RunUntil(() => probe.Audio.IsRunning));
        Assert.Equal("Song", probe.Maps.CurrentSet.Title);

        run.Send("click \"Play\"");
        // The type pattern asks for the Play button's song selection, not the editor's selection
        // screen.
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection and not EditorSelection));
        run.Send("click \"Back\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));

        run.Send("click \"Edit\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is EditorSelection));
        run.Send("click \"Back\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));

        run.Send("click \"Exit\"");
        // Exit only asks the host to stop; Exited reports that request, so the wait needs no
        // further frames once it is set.
        Assert.True(run.RunUntil(() => run.Exited));
    }

    [Fact]
    public void F5PlaysAnotherSongAndF1GoesBackToTheOneBefore()
    {
        // Three sets give F5 somewhere else to go. Holding the first set's reference lets F1 be
        // checked for returning to that same object.
        var (run, probe) = UnlockedMenu("One", "Two", "Three");
        using var _ = run;
        Assert.True(run.RunUntil(() => probe.Audio.IsRunning));
        var first = probe.Maps.CurrentSet;

        run.Send("key F5");
        Assert.True(run.RunUntil(() => probe.Maps.CurrentSet != first && probe.Audio.IsRunning));
        run.Send("key F1");
        Assert.True(run.RunUntil(() => probe.Maps.CurrentSet == first && probe.Audio.IsRunning));
        Assert.True(run.WaitForText($"text: {first.Title}"));
    }

    [Fact]
    public void RightClickOnTheMainMenuOpensItsMusicMenu()
    {
        var (run, probe) = UnlockedMenu();
        using var _ = run;
        Assert.True(run.RunUntil(() => probe.Audio.IsRunning));

        run.Send("click 960 540 right");
        Assert.True(run.WaitForText("text: Previous"));
        run.Send("click \"Pause\"");
        Assert.True(run.RunUntil(() => !probe.Audio.IsRunning));
    }

    [Fact]
    public void AnnouncementsCardWithNoNewsLoadedOpensNothing()
    {
        var (run, _) = UnlockedMenu();
        using var __ = run;
        var announcements = ((MainMenu)run.CurrentScreen!).AnnouncementsScreen;

        // No server answers, so no news is listed under the card when it is clicked.
        ClickOn(run, announcements.TiltedContent);
        run.RunFor(1000);
        Assert.False(run.Exited);
        // An Alpha of 0 means the announcement list under the card stayed hidden after a second of
        // frames.
        Assert.Equal(0, announcements.AnnouncementContainer.Alpha);
    }

    [Fact]
    public void WithNoMapsTheMusicKeysPlayNothingAndPlayOpensTheBeatmapManager()
    {
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);
        // With no maps, a click at this point is what leaves the start screen here, in place of a
        // key.
        run.Send("click 960 540");
        Assert.True(run.WaitForText("text: Play"));

        // Each key is sent with its own second of frames, so every music key has had time to act
        // before the checks.
        foreach (string key in new[] { "F3", "F1", "F5" })
            run.Send($"key {key}");
        Assert.False(run.Exited);
        Assert.False(probe.Audio.IsRunning);

        run.Send("click \"Play\"");
        Assert.True(run.WaitForText("text: You don't have any beatmaps, please download some"));
        // Play with no maps opens the beatmap manager's taskbar module and leaves the main menu as
        // the current screen.
        Assert.True(probe.Modules.BeatmapManager.TaskbarButton.Active);
        Assert.IsType<MainMenu>(run.CurrentScreen);
    }

    [Fact]
    public void ModMenuSetsTheGameModsAndRefusesIncompatibleOnes()
    {
        var (run, _) = UnlockedMenu();
        using var __ = run;
        // Enter on the unlocked menu opens song selection, where the Mods button is.
        run.Send("key Enter");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));

        run.Send("click \"Mods\"");
        Assert.True(run.WaitForText("text: Slow Mo"));
        run.Send("click \"Slow Mo\"");
        Assert.Equal(Mods.SlowMo, run.Game.Mods);
        // The Mods button shows the chosen mod's badge beside the one in the menu.
        Assert.Equal(2, run.Screen().Split('\n').Count(line => line == "text: SM"));

        // Speedrun cannot go with Slow Mo; Hidden can.
        run.Send("click \"Speedrun\"");
        // The refused Speedrun leaves the flags exactly as they were. The next click then shows
        // Hidden combining with Slow Mo into both flags.
        Assert.Equal(Mods.SlowMo, run.Game.Mods);
        run.Send("click \"Hidden\"");
        Assert.Equal(Mods.SlowMo | Mods.Hidden, run.Game.Mods);

        run.Send("click \"Clear\"");
        Assert.Equal(Mods.None, run.Game.Mods);
    }

    [Fact]
    public void SettingsLanguageRefusesALanguageWithoutTranslationAndTextStaysEnglish()
    {
        var (run, probe) = UnlockedMenu();
        using var _ = run;

        // The settings button shows no text to click by, so it is reached by position once
        // hovered.
        ClickOn(run, probe.Modules.SettingsButton);
        Assert.True(run.WaitForText("text: Graphics"));
        run.Send("click \"Graphics\"");
        Assert.True(run.WaitForText("text: Language"));

        run.Send("click \"English (Great Britain)\"");
        run.Send("click \"Deutsch\"");
        Assert.True(run.WaitForText("text: Language not available"));
        Assert.Equal("EN_GB", probe.FrameworkConfig.Get<string>(FrameworkSetting.Locale));
        string screen = run.Screen();
        Assert.Contains("text: English (Great Britain)", screen);
        Assert.Contains("text: Window mode", screen);
    }

    [Fact]
    public void MouseWheelSetsTheVolumeAndAudioSettingsSetTheOffset()
    {
        var (run, probe) = UnlockedMenu();
        using var _ = run;

        // One wheel notch down lowers the universal volume by 5 %, from 1 to 0.95. The assertion
        // compares to 3 decimal places.
        run.Send("scroll -1");
        Assert.True(run.WaitForText("text: 95%"));
        Assert.Equal(0.95, probe.FrameworkConfig.Get<double>(FrameworkSetting.VolumeUniversal), 3);
        run.Send("scroll 1");
        Assert.True(run.WaitForText("text: 100%"));
        Assert.Equal(1, probe.FrameworkConfig.Get<double>(FrameworkSetting.VolumeUniversal), 3);

        ClickOn(run, probe.Modules.SettingsButton);
        Assert.True(run.WaitForText("text: Audio"));
        run.Send("click \"Audio\"");
        Assert.True(run.WaitForText("text: Current: 0.0 ms"));
        // +10 ms then −1 ms from 0 gives 9.0 ms. The value is checked in the config and in
        // game.ini, where it is written as "AudioOffset = 9".
        run.Send("click \"+ 10 ms\"");
        run.Send("click \"- 1 ms\"");
        Assert.True(run.WaitForText("text: Current: 9.0 ms"));
        Assert.Equal(9f, probe.GameConfig.Get<float>(MainSettings.AudioOffset));
        Assert.Contains("AudioOffset = 9", File.ReadAllText(Path.Combine(run.GamePath, "game.ini")));

        run.Send("click \"Reset offset\"");
        Assert.True(run.WaitForText("text: Current: 0.0 ms"));
    }

    [Fact]
    public void MusicModulePausesSeeksAndGoesBackAndOn()
    {
        var (run, probe) = UnlockedMenu();
        using var _ = run;
        var music = probe.Modules.MusicSelector;
        Assert.True(run.RunUntil(() => probe.Audio.IsRunning));

        ClickOn(run, probe.Modules.MusicSelecorButton);
        // The wait ends when the anchor button reports active and the selector's X has gone below
        // zero.
        Assert.True(run.RunUntil(() => music.ButtonAnchor.Active && music.X < 0));

        ClickOn(run, music.PlayButton);
        // Each ClickOn ends with a second of frames, so play and pause are checked right away,
        // without a further wait.
        Assert.False(probe.Audio.IsRunning);
        ClickOn(run, music.PlayButton);
        Assert.True(probe.Audio.IsRunning);

        // Three quarters along the bar is 90 s into the two-minute track.
        ClickOn(run, music.ProgressBar, 0.75f);
        // 0.75 × 120 s = 90 s. The upper bound leaves room for the track to play on during the
        // frames after the click.
        Assert.InRange(probe.Audio.AudioTime, 90_000, 95_000);

        // With one set, previous and next both start it again from the beginning.
        ClickOn(run, music.PreviousButton);
        Assert.True(run.RunUntil(() => probe.Audio.IsRunning && probe.Audio.AudioTime < 10_000));
        // Seeking back to 90 s before Next makes a restart from the beginning show up as a time
        // under 10 s.
        ClickOn(run, music.ProgressBar, 0.75f);
        ClickOn(run, music.NextButton);
        Assert.True(run.RunUntil(() => probe.Audio.IsRunning && probe.Audio.AudioTime < 10_000));
        Assert.Equal("Song", probe.Maps.CurrentSet.Title);
        Assert.False(run.Exited);
    }
}
