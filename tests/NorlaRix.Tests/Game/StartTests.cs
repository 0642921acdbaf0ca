/*
 * Two start-up paths through a full game run. A first run creates the Maps folder, passes the
 * warning and setup to reach the main menu, then exits through the confirmation dialog. The test
 * then reads the written framework.ini. A later run goes straight from the intro to the main menu,
 * even with an extra folder in the game folder.
 */
using NorlaRix.Game.UI.Screens;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class StartTests
{
    [Fact]
    public void FirstRunGoesFromTheWarningToSetupAndTheMainMenuThenExits()
    {
        using var run = new GameRun();

        Assert.True(run.RunUntil(() => run.CurrentScreen is IntroAnim));
        // Checked once the intro shows, so the game has created the folder during start-up.
        Assert.True(Directory.Exists(Path.Combine(run.GamePath, "Maps")));
        Assert.True(run.WaitForText("text: Proceed"));

        run.Send("click \"Proceed\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SetupScreen));

        Assert.True(run.WaitForText("text: Skip Setup"));
        run.Send("click \"Skip Setup\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));

        run.Send("key Escape");
        Assert.True(run.WaitForText("text: Are you sure you want to exit?"));
        run.Send("click \"Yes\"");
        // framework.ini is read only after the exit, once the settings have been written.
        Assert.True(run.RunUntil(() => run.Exited));
        // The exit fades the track, not the sound effects setting.
        Assert.Contains("VolumeEffect = 1", File.ReadAllLines(run.Host.Storage.GetFullPath("framework.ini")));
    }

    [Fact]
    public void LaterRunsGoFromTheIntroToTheMainMenu()
    {
        // A folder of the player's own in the game folder does not stop the start.
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => Directory.CreateDirectory(Path.Combine(gamePath, "My Songs")));

        // Both screens are awaited in turn, so the intro must come up before the main menu.
        Assert.True(run.RunUntil(() => run.CurrentScreen is IntroAnim));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
    }
}
