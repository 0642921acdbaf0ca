/*
 * Player variant for the tutorial with skipping removed and a custom ending. When play ends it
 * fades the HUD out, and once audio has stopped it leaves the screen and moves audio on.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Screens;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Screens;

public partial class TutorialPlayer : Player
{
    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    internal TutorialPlayer() : base(false, false)
    {
        // Deferred because the [Resolved] MapManager is injected only after construction; the
        // scheduled task runs once the screen is loaded and updating.
        Schedule(() =>
        {
            Background.SwitchBackground(MapManager.CurrentDiff.BackgroundPath, 200);
        });

        // ensure every hide transformation is instant
        Modules.InstantHide();
    }

    /// <summary>
    /// Empty override, so skip requests do nothing.
    /// </summary>
    protected override void Skip() { }

    protected override void FinishLoading(int firstElementTp)
    {
        SkipContainer!.Expire();
        base.FinishLoading(firstElementTp);
    }

    protected override void GoToRanking()
    {
        // hide everything when the player ends
        if (CanHandle)
        {
            // Clearing CanHandle makes the HUD fade happen only once.
            CanHandle = false;
            LowerStruct.FadeOut(500);
            UpperBar.FadeOut(500);
            ScoreLabel.FadeOut(500);
            ScoreInd.FadeOut(500);
            AccuracyInd.FadeOut(500);
            Accuracy.FadeOut(500);
            RightLine.FadeOut(500);
            LeftLine.FadeOut(500);
            ComboInd.FadeOut(500);
            ComboIndOV.FadeOut(500);
            UpperInd.FadeOut(500);
            LowerInd.FadeOut(500);
            RightContainer.FadeOut(500);
            LeftContainer.FadeOut(500);
            Length.FadeOut(500);
            Timer.FadeOut(500);
            TimeBar.FadeOut(500);
            Background.FadeTo(1, 500);
        }

        // While audio still runs, the method stops after the fade; leaving the screen needs a
        // later call after playback ends.
        if (AudioManager.IsRunning)
            return;
        Background.FadeTo(0.7f, 300);
        Background.SwitchBackground(null, 500);

        // Exits only if this player is the current screen, so a call made after another screen has
        // taken over does nothing.
        if (this.GameBase.ScreenManager.CurrentScreen is TutorialPlayer)
        {
            this.Exit();
            AudioManager.Next(true);
        }
    }
}
