/*
 * Runs a step-by-step setup screen. On load it shows and switches the background, enables overlay
 * messages, dims the view, and puts every Workflow step into one framed panel under Skip, Previous
 * and Next buttons. Setting CurrentMenu fades the chosen step in and the others out. Index comes
 * from the current step's position in Workflow, so NextStep and PreviousStep move one step and
 * then refresh the buttons. Finishing, from Skip or from Next on the last step, pushes a MainMenu,
 * and this screen exits once it is resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.SetupScreen;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Screens;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Screens;

public partial class SetupScreen : Screen
{
    private Drawable _currentMenu;

    [BackgroundDependencyLoader]
    private void Load(OverlayManager overlays,BackgroundManager backgroundManager)
    {
        backgroundManager.Alpha = 1f;
        backgroundManager.SwitchBackground();
        overlays.CanShowMessages = true;
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Color4.Black.Opacity(0.5f),
            Depth = 2f
        });
        var container = new Container()
        {
	        Width = 1920,
	        Height = 940,
	        Masking = true,
	        CornerRadius = 10f,
	        Anchor = Anchor.Centre,
	        Origin = Anchor.Centre,
	        Scale = new Vector2(0.9f),
	        Depth = 1f,
	        EdgeEffect = new EdgeEffectParameters
	        {
		        Type = EdgeEffectType.Shadow,
		        Colour = Color4.Black.Opacity(0.5f),
		        Radius = 10f
	        },
	        Children = new Drawable[]
	        {
		        Background = new BlockingBox
                {
                    Colour = Constants.GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1
                }
	        }
        };
	        
        // All steps are added to the panel at once and stay there; moving between steps only
        // changes their alpha through CurrentMenu.
        container.AddRange(Workflow);
        AddInternal(container);
        AddInternal(SkipButton = new UISmallButton(SetupStrings.Skip,
            new Vector2(-30, 20),
            new Vector2(400,70),
            Constants.GameColors.Primary,
            Finish,
            Anchor.TopRight,
            Anchor.TopRight));
        
        AddInternal(PreviousButton = new UISmallButton(SetupStrings.Previous,
            new Vector2(-5, -20),
            new Vector2(940,70),
            Constants.GameColors.Tertiary,
            PreviousStep,
            Anchor.BottomCentre,
            Anchor.BottomRight));
        
        AddInternal(NextButton = new UISmallButton(SetupStrings.Next,
            new Vector2(5, -20),
            new Vector2(920, 70),
            Constants.GameColors.Secondary,
            NextStep,
            Anchor.BottomCentre,
            Anchor.BottomLeft));
        
        // Selecting the first step fades the other steps out, and UpdateButtons then hides
        // Previous because Index is 0.
        CurrentMenu = Workflow.First();
        UpdateButtons();
    }

    public BlockingBox Background { get; set; }

    public UISmallButton SkipButton { get; set; }

    public UISmallButton NextButton { get; set; }

    public UISmallButton PreviousButton { get; set; }
    
    public Drawable[] Workflow { get; } =
    [
		new LanguageMenu(),
		new InstallTutorial(),
		new VolumeTutorial(),
		new HelpScreenTutorial(),
		new OnlineTutorial()
    ];
    
    /// <summary>
    /// IndexOf returns -1 while _currentMenu is not a Workflow entry, which is the case until Load
    /// assigns the first step.
    /// </summary>
    public int Index => Workflow.IndexOf(_currentMenu);

    private void UpdateButtons()
    {
	    // With the five Workflow steps, finish is true only when Index is 4.
	    var finish = Index + 1 == Workflow.Length;
	    PreviousButton.Alpha = Index != 0 ? 1 : 0;
	    NextButton.SText.Text = finish ? SetupStrings.Finish : SetupStrings.Next;
	    // Skip is hidden on the last step because Next already calls Finish there.
	    SkipButton.Alpha = finish ? 0 : 1;
    }

    private void NextStep()
    {
	    // On the last step Next finishes instead of indexing past the array.
	    if (Index + 1 == Workflow.Length)
	    {
		    Finish();
		    return;
	    }
	    
	    CurrentMenu = Workflow[Index + 1];
	    UpdateButtons();
    }

    private void PreviousStep()
    {
	    // Previous is hidden on the first step, but this check still stops Index - 1 from reaching
	    // -1.
	    if (Index == 0)
		    return;
	    
	    CurrentMenu = Workflow[Index - 1];
	    UpdateButtons();
    }
    

    public Drawable CurrentMenu
    {
	    get => _currentMenu;
	    set
	    {
		    // Each step fades over 100 ms, so the old and new steps briefly overlap.
		    foreach (var c in Workflow)
			    c.FadeTo(c == value ? 1 : 0, 100);
		    
		    _currentMenu = value;
	    }
    }

    private void Finish()
    {
	    // The push is scheduled onto this screen's update thread instead of running inside the
	    // button callback.
	    Schedule(() =>
	    {
		    this.Push(new MainMenu());
	    });
    }

    public override void OnResuming(ScreenTransitionEvent e)
    {
	    base.OnResuming(e);
	    
	    // Coming back from MainMenu closes setup instead of showing it again.
	    this.Exit();
    }
}
