/*
 * Screen skeleton whose load, update, click, dispose and exit overrides only call the base Screen,
 * so it behaves like a plain Screen.
 */
using osu.Framework.Allocation;
using osu.Framework.Screens;

namespace NorlaRix.Game.UI.Screens;

public partial class Template : Screen
{
    [BackgroundDependencyLoader]
    private void Load()
    {
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override bool OnClick(osu.Framework.Input.Events.ClickEvent e)
    {
        return base.OnClick(e);
    }

    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);
    }

    public override bool OnExiting(ScreenExitEvent next)
    {
        return base.OnExiting(next);
    }
}
