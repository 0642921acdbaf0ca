/*
 * Debug screen that adds a bottom-right Reload button to rebuild its contents, and pushes an
 * IntroAnim screen on top of itself once its own loading completes.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Screens;
using osuTK;

namespace NorlaRix.Game.UI.Screens;

public partial class Debug : Screen
{
    [Resolved]
    private BackgroundManager Background { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load(AudioManager audio, MapManager maps)
    {
        AddInternal(new UISmallButton("Reload", Vector2.Zero, new Vector2(300, 50), GameColors.Primary, () =>
        {
            // Removing all internal children first keeps repeated reloads from stacking duplicate
            // buttons, and Load then re-adds them using the same injected managers.
            ClearInternal();
            Load(audio, maps);
        }, Anchor.BottomRight, Anchor.BottomRight));

        OnLoadComplete += _ =>
        {
            this.Push(new IntroAnim());
        };
    }

    public override bool OnExiting(ScreenExitEvent next)
    {
        return base.OnExiting(next);
    }
}
