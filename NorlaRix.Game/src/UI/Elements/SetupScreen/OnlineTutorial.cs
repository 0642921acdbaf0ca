/*
 * Lays out a 1920×940 centred setup page with a title, a description and two buttons that pass the
 * user on to the task bar's account screens. Login goes through the task bar's OpenModule, while
 * Register fades in the register form and the task bar background directly. Both handlers use the
 * ModulesOverlay resolved from dependencies.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;
using Container = osu.Framework.Graphics.Containers.Container;

namespace NorlaRix.Game.UI.Elements.SetupScreen;

public partial class OnlineTutorial : Container
{
    /// <summary>
    /// A ModulesOverlay must be cached by an ancestor before this loads, or dependency resolution
    /// fails.
    /// </summary>
    [Resolved]
    private ModulesOverlay TaskBar { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Width = 1920f;
        Height = 940f;
        AddInternal(new SpriteText()
        {
            Text = SetupStrings.OnlineTutorialTitle,
            Font = new FontUsage("Varela", 100),
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre,
            Y = -300,
        });
        // A CentreRight origin with width 960 puts the description in the left half, leaving the
        // right half for the buttons.
        AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
        {
            Width = 960,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreRight,
            Text = SetupStrings.OnlineTutorialDesc,
            Padding = new MarginPadding(30f),
            TextAnchor = Anchor.CentreLeft,
        });
        // Both buttons sit 10 px right of centre; the BottomLeft origin at Y −20 and the TopLeft
        // origin at Y +20 leave a 40 px gap between them.
        AddInternal(new UIButton(ModulesStrings.Login, new Vector2(10f, -20f), new Vector2(940, 70), GameColors.Secondary, LoginClick, Anchor.Centre, Anchor.BottomLeft));
        AddInternal(new UIButton(ModulesStrings.Register, new Vector2(10f, 20f), new Vector2(940, 70), GameColors.Secondary, RegisterClick, Anchor.Centre, Anchor.TopLeft));

    }

    private void RegisterClick()
    {
        // The form and background fade in over 100 ms here instead of going through OpenModule.
        TaskBar.RegisterForm.FadeIn(100);
        TaskBar.Background.FadeIn(100);
    }

    private void LoginClick()
    {
        TaskBar.OpenModule(TaskBar.LoginScreen);
    }
}
