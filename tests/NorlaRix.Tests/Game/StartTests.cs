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
        Assert.True(run.RunUntil(() => run.Exited));
    }

    [Fact]
    public void LaterRunsGoFromTheIntroToTheMainMenu()
    {
        using var run = new GameRun(firstRun: false);

        Assert.True(run.RunUntil(() => run.CurrentScreen is IntroAnim));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
    }
}
