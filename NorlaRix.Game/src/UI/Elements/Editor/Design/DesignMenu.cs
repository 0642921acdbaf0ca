/*
 * Builds the design editor screen: a 40-pixel top bar holding view selectors, layer visibility
 * toggles and a scroll-link toggle, above a shared design engine viewer and three editor panels
 * stacked in the same area. Only the panel for the current view is shown; SwitchView sets the
 * others' alpha to 0. Edits in the compose and scripting panels pass through TriggerChange and set
 * DesignChanged. Choosing a design goes through SetDesign, which hands it to the engine and to the
 * view and compose panels, and brightens the Compose and Scripting buttons. Keyboard and scroll
 * input seek the current track, either by a millisecond or by beat-snapped steps taken from the
 * BPM change at the current time.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Editor.Design.Components;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor.Design;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Design;

public partial class DesignMenu : EditorMenu
{
    public const string DESIGN_FOLDER = "design";
    
    [Resolved]
    private AudioManager Audio { get; set; } = null!;
    
    /// <summary>
    /// Supplied by the owner through the constructor, so the snap divisor and playback time are
    /// read live on every scroll or key press.
    /// </summary>
    private BindableInt BeatSnap { get; set; }
    private BindableDouble AudioTime { get; }
    private Beatmap WorkingBeatmap { get; set; }

    private Box _bg = null!;
    
    public BeatmapDesign? CurrentDesign { get; private set; }
    public DesignEngineEditorViewer Engine { get; private set; }

    private Container EngineContainer { get; set; }
    
    [Resolved]
    private GameBase GameBase { get; set; } = null!;
    
    private ViewDesignEditor _viewDesignEditor;
    private ComposeDesignEditor _composeDesignEditor;
    private ScriptDesignEditor _scriptDesignEditor;
    
    /// <summary>
    /// Starts as Compose, but SwitchView(View) runs on load completion, so View is the first view
    /// actually shown.
    /// </summary>
    private DesignEditorView DesignEditorView { get; set; } = DesignEditorView.Compose;
    private readonly Dictionary<DesignEditorView, Box> _selectorBgs = new Dictionary<DesignEditorView, Box>();
    
    /// <summary>
    /// Visibility flag per layer, all set to true while the right bar is built; hover-lost reads it
    /// to choose the label opacity.
    /// </summary>
    private readonly Dictionary<DesignViewerLayer, bool> _layerActivated = new Dictionary<DesignViewerLayer, bool>();

    private readonly BindableBool _linkScroll = new BindableBool(true);

    /// <summary>
    /// Used by SwitchView to pick which panel is visible and by Update to resize every panel each
    /// frame.
    /// </summary>
    private readonly Dictionary<DesignEditorView, Drawable> _menus = new Dictionary<DesignEditorView, Drawable>();
    /// <summary>
    /// Kept so SetDesign can dim or brighten the Compose and Scripting selectors.
    /// </summary>
    private readonly Dictionary<DesignEditorView, FlexContainer> _buttons = new Dictionary<DesignEditorView, FlexContainer>();
    
    /// <summary>
    /// One-shot guard: while true, the next TriggerChange call is swallowed and the flag is
    /// cleared, whatever caused that call.
    /// </summary>
    private bool _blockTriggerChange = false;
    
    /// <summary>
    /// Set to true by compose and scripting edits and reset to false whenever SetDesign runs.
    /// </summary>
    public bool DesignChanged { get; private set; } = false;
    
    public DesignMenu(Beatmap beatmap, BindableDouble audioTime, BindableInt beatSnap)
    {
        WorkingBeatmap = beatmap;
        AudioTime = audioTime;
        BeatSnap = beatSnap;
    }
    
    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_bg = new Box()
        {
            Colour = GameColors.Background,
            RelativeSizeAxes = Axes.Both,
            Depth = 1
        });
        
        // Top bar
        {
            // The 40-pixel height here matches the 40 that Update subtracts, so the engine and
            // panels fill exactly the space below the bar.
            var topBar = new Container()
            {
                RelativeSizeAxes = Axes.X,
                Height = 40,
                Depth  = -1,
                Child = new BlockingBox()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background.Darken(0.5f)
                }
            };
            // View selectors sit at the default top-left, layer toggles at top-right and utility
            // toggles at top-centre.
            GenerateTopLeftBar(topBar);
            GenerateTopRightBar(topBar);
            GenerateTopUtils(topBar);
            AddInternal(topBar);
        }
        
        // The 800 height only lasts until the first Update, which resizes the container to the
        // draw height minus the bar.
        EngineContainer = new Container()
        {
            Child = Engine = new DesignEngineEditorViewer(AudioTime)
            {
                Depth = -1
            },
            RelativeSizeAxes = Axes.X,
            Height = 800,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre,
            Depth = 0.5f
        };
        
        AddInternal(EngineContainer);
        
        // All three panels share the same engine, beatmap and audio time and overlap in one area;
        // only alpha tells them apart.
        AddInternal(_viewDesignEditor = new ViewDesignEditor(Engine, WorkingBeatmap, AudioTime)
        {
            RelativeSizeAxes = Axes.X,
            Height = 800,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre,
        });
        _menus[DesignEditorView.View] = _viewDesignEditor;
        _viewDesignEditor.OnDesignSelect += SetDesign;
        
        AddInternal(_composeDesignEditor = new ComposeDesignEditor(Engine, WorkingBeatmap, AudioTime)
        {
            RelativeSizeAxes = Axes.X,
            Height = 800,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre,
        });
        // The handlers run in order: TriggerChange first, then DesignChanged is set, so even a
        // swallowed trigger still marks the design as changed.
        _composeDesignEditor.OnChangeTrigger += TriggerChange;
        _composeDesignEditor.OnChangeTrigger += () => DesignChanged = true;
        _menus[DesignEditorView.Compose] = _composeDesignEditor;
        
        AddInternal(_scriptDesignEditor = new ScriptDesignEditor(Engine, WorkingBeatmap, AudioTime)
        {
            RelativeSizeAxes = Axes.X,
            Height = 800,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre,
        });
        _scriptDesignEditor.OnChangeTrigger += TriggerChange;
        _scriptDesignEditor.OnChangeTrigger += () => DesignChanged = true;
        // Besides the view panel, the scripting panel can also replace the current design through
        // SetDesign.
        _scriptDesignEditor.SetDesign += SetDesign;
        _menus[DesignEditorView.Scripting] = _scriptDesignEditor;

        // Until this runs, all three panels keep their default alpha and are drawn on top of one
        // another.
        OnLoadComplete += _ => SwitchView(DesignEditorView.View);

        OnLoadComplete += _ =>
        {
            _viewDesignEditor.RegenerateLoaderContainer();
        };

        // An existing design is selected on a scheduled update with the change guard raised, so
        // the first TriggerChange that follows does not reach the base class.
        if (WorkingBeatmap.DesignPresent)
            Schedule(() =>
            {
                _blockTriggerChange = true;
                _viewDesignEditor.SelectDesign();
            });
    }

    private void GenerateTopRightBar(Container mainCont)
    {
        var cont = new FillFlowContainer()
        {
            Direction = FillDirection.Horizontal,
            RelativeSizeAxes = Axes.Y,
            AutoSizeAxes = Axes.X,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight
        };

        // One toggle per DesignViewerLayer value, each starting in the visible state with an
        // open-eye icon.
        foreach (var layer in Enum.GetValues<DesignViewerLayer>())
        {
            var barEle = new FlexContainer()
            {
                AutoSizeAxes = Axes.X,
                RelativeSizeAxes = Axes.Y,
            };
            
            var background = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
                Alpha = 0,
            };

            var textFlowContainer = new TextFlowContainer(s =>
            {
                s.Font = new FontUsage("Varela", 25);
            })
            {
                AutoSizeAxes = Axes.X,
                RelativeSizeAxes = Axes.Y,
                Margin = new MarginPadding()
                {
                    Horizontal = 10,
                    Vertical = 2.5f
                },
                Anchor = Anchor.Centre,
                TextAnchor = Anchor.CentreLeft,
                Origin = Anchor.Centre
            };

            var icon = new SpriteText
            {
                Text    = FontAwesome.Regular.Eye.Icon.ToString(),
                Font    = new FontUsage(FontAwesome.Regular.Eye.FontName, 25),
                Margin = new MarginPadding()
                {
                    Right = 10
                }
            };

            barEle.Add(background);
            barEle.Add(textFlowContainer);
            textFlowContainer.AddText(icon);
            textFlowContainer.AddText(" ");
            textFlowContainer.AddText(layer.ToString());

            cont.Add(barEle);

            // Hovering shows the label at full opacity; on hover-lost it returns to 1 for an
            // active layer or 0.2 for a hidden one.
            barEle.OnHoverEvent += _ =>
            {
                background.FadeTo(0.2f, 100);
                textFlowContainer.FadeIn(100);
            };
            barEle.OnHoverLostEvent += _ =>
            {
                background.FadeTo(0f, 100);
                textFlowContainer.FadeTo(_layerActivated[layer] ? 1f : 0.2f, 100);
            };
            _layerActivated[layer] = true;
            // A click flips the flag, passes the new visibility to the engine and swaps the eye
            // icon; the label opacity updates on the next hover-lost.
            barEle.OnClickEvent += _ =>
            {
                _layerActivated[layer] = !_layerActivated[layer];
                Engine.SetLayerVisibility(layer, _layerActivated[layer]);
                icon.Text = _layerActivated[layer]
                    ? FontAwesome.Regular.Eye.Icon.ToString()
                    : FontAwesome.Regular.EyeSlash.Icon.ToString();
            };
        }
        
        mainCont.Add(cont);
    }

    private void GenerateTopLeftBar(Container mainCont)
    {
        var cont = new FillFlowContainer()
        {
            Direction = FillDirection.Horizontal,
            RelativeSizeAxes = Axes.Y,
            AutoSizeAxes = Axes.X,
        };

        // One selector per DesignEditorView value; each background is stored so SwitchView can
        // highlight the current one.
        foreach (var view in Enum.GetValues<DesignEditorView>())
        {
            var barEle = new FlexContainer()
            {
                AutoSizeAxes = Axes.X,
                RelativeSizeAxes = Axes.Y,
            };

            barEle.Add(new SpriteText
            {
                Text = view.ToString(),
                Font = new FontUsage("Varela", 25),
                Margin = new MarginPadding()
                {
                    Horizontal = 10,
                    Vertical = 2.5f
                },
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            });
            
            var background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
                Alpha = 0,
            };
            
            barEle.Add(background);
            _selectorBgs[view] = background;

            barEle.OnHoverEvent += _ =>
            {
                // Hover and click do nothing while the beatmap has no designboard file, so views
                // cannot be switched until one exists.
                if (String.IsNullOrWhiteSpace(WorkingBeatmap.DesignboardFile))
                    return;
                
                background.FadeTo(0.2f, 100);
            };
            barEle.OnHoverLostEvent += _ =>
            {
                if (string.IsNullOrWhiteSpace(WorkingBeatmap.DesignboardFile)) 
                    return;
                
                // The selector of the current view stays lightly highlighted at 0.1 instead of
                // being cleared.
                background.FadeTo(view == DesignEditorView ? 0.1f : 0, 100);
            };
            barEle.OnClickEvent += _ =>
            {
                if (string.IsNullOrWhiteSpace(WorkingBeatmap.DesignboardFile)) 
                    return;
                
                SwitchView(view);
            };

            // Only the View selector starts fully opaque; SetDesign raises Compose and Scripting
            // to 1 once a non-null design is set.
            if (view != DesignEditorView.View)
            {
                barEle.Alpha = 0.3f;
            }
            
            _buttons[view] = barEle;
            
            cont.Add(barEle);
        }

        mainCont.Add(cont);
    }

    private void GenerateTopUtils(Container mainCont)
    {
        var cont = new FillFlowContainer()
        {
            Direction = FillDirection.Horizontal,
            AutoSizeAxes = Axes.X,
            RelativeSizeAxes = Axes.Y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Spacing = new Vector2(10, 0)
        };
        cont.Add(GetShortToggle(_linkScroll, GameColors.Tertiary, FontAwesome.Solid.Unlink, FontAwesome.Solid.Link, EditorStrings.AbsoluteTimingToggle));
        mainCont.Add(cont);
    }

    /// <summary>
    /// Builds a 50-pixel-wide icon button bound to a BindableBool. When enabled it shows
    /// enabledIcon, or icon if that is null, tinted with colour at full opacity over a white
    /// background at 0.2. When disabled it shows icon in white at 0.3 over a hidden background
    /// tinted with colour.
    /// </summary>
    private FlexContainer GetShortToggle(BindableBool toggle, Colour4 colour, IconUsage icon, IconUsage? enabledIcon = null,
                                         LocalisableString? tooltipText = null, LocalisableString? tooltipDesc = null)
    {
        var background = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0,
            Depth = 1
        };
        var spriteIcon = new SpriteIcon
        {
            Size   = new Vector2(25),
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth  = -1
        };

        var container = new FlexContainer
        {
            RelativeSizeAxes = Axes.Y,
            Width = 50,
            Children = new Drawable[]
            {
                background,
                spriteIcon,
            },
            TooltipText = tooltipText,
            TooltipDesc = tooltipDesc
        };
        
        container.OnHoverEvent += _  => background.FadeTo(0.4f, 100);
        container.OnHoverLostEvent += _ => background.FadeTo(toggle.Value ? 0.2f : 0, 100);
        // The click flips the bindable and refreshes at once; the ValueChanged handler below also
        // keeps the visuals in sync when the value is changed from elsewhere.
        container.OnClickEvent += _ =>
        {
            toggle.Value = !toggle.Value;
            Update();
        };
        
        toggle.ValueChanged += _ => Update();
        
        // Within this method, Update refers to this local function, not to the drawable's Update
        // override.
        void Update()
        {
            spriteIcon.Icon = toggle.Value ? enabledIcon ?? icon : icon;
            spriteIcon.FadeColour(toggle.Value ? colour : Colour4.White, 100);
            spriteIcon.FadeTo(toggle.Value ? 1 : .3f, 100);
            background.FadeColour(toggle.Value ? Colour4.White : colour, 100);

            // While hovered, the 0.4 hover highlight is left alone; hover-lost restores the
            // resting value later.
            if (!container.IsHovered)
                background.FadeTo(toggle.Value ? 0.2f : 0, 100);
        }

        // The initial state is applied with zero duration so the button appears already settled.
        spriteIcon.Icon = toggle.Value ? enabledIcon ?? icon : icon;
        spriteIcon.FadeColour(toggle.Value ? colour : Colour4.White, 0);
        background.FadeColour(toggle.Value ? Colour4.White : colour, 0);
        background.FadeTo(toggle.Value ? 0.2f : 0, 0);

        return container;
    }

    private void SwitchView(DesignEditorView view)
    {
        foreach (var bg in _selectorBgs)
        {
            // The selected background is 0.2 when its selector is hovered, otherwise 0.1.
            if (bg.Key == view)
                bg.Value.FadeTo(bg.Value.Parent.IsHovered ? 0.2f : 0.1f, 100);
            else
                bg.Value.FadeTo(0f, 100);
        }
        
        foreach (var menu in _menus)
        {
            menu.Value.Alpha = menu.Key == view ? 1 : 0;
        }
        
        DesignEditorView = view;
    }
    
    /// <summary>
    /// Linked scrolling moves by beat-snapped steps; otherwise the scroll amount is added directly
    /// as milliseconds.
    /// </summary>
    public override void OnScrollBehaviour(float scroll)
    {
        if (_linkScroll.Value)
        {
            OnScrollBehaviour(scroll, false);
            return;
        }
        
        Audio.CurrentTrack.Seek(AudioTime.Value + scroll);
    }

    public void OnScrollBehaviour(float scroll, bool ignoreSubBeat)
    {
        var bpmChange = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);
        // Snap 9 is mapped to a divisor of 12 and snap 10 to 16; any other value is used as given,
        // and ignoreSubBeat forces a whole beat.
        var bar = ignoreSubBeat ? 1 : BeatSnap.Value switch { 9 => 12, 10 => 16, _ => BeatSnap.Value };
        // Milliseconds per beat divided by the divisor: at 120 BPM with snap 4, 60000 / 120 = 500
        // ms per beat and 500 / 4 = 125 ms per step.
        var step = 60000f / bpmChange.BPM / bar;
        // Continuing the example, scrolling 1 at 1000 ms aims at 1125 ms, which is passed to
        // FindNearestSubBeat with the same divisor of 4 before seeking.
        Audio.CurrentTrack.Seek(bpmChange.FindNearestSubBeat(AudioTime.Value + (scroll) * step, bar));
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        switch (e.Key)
        {
            // Ctrl moves one whole beat, Shift moves one snapped step and no modifier moves 1 ms;
            // the key is reported as handled in all three cases.
            case Key.A or Key.Left:
            {
                if (e.ControlPressed)
                    OnScrollBehaviour(-1, true);
                else if (e.ShiftPressed)
                    OnScrollBehaviour(-1f, false);
                else
                    Audio.CurrentTrack.Seek(AudioTime.Value - 1);

                return true;
            }

            case Key.D or Key.Right:
                {
                    if (e.ControlPressed)
                        OnScrollBehaviour(1, true);
                    else if (e.ShiftPressed)
                        OnScrollBehaviour(1f, false);
                    else
                        Audio.CurrentTrack.Seek(AudioTime.Value + 1);

                    return true;
                }
        }
        
        // Every other key goes to the base editor menu.
        return base.OnKeyDown(e);
    }

    protected override void Update()
    {
        base.Update();
        
        // Runs every frame so the engine and all panels follow the screen height, minus the
        // 40-pixel top bar.
        EngineContainer.Height = DrawHeight - 40;
        foreach (var menu in _menus.Values)
        {
            menu.Height = DrawHeight - 40;
        }
    }

    /// <summary>
    /// This menu keeps no state to reload from the map source, so the override is empty.
    /// </summary>
    public override void RefreshMapFromSource() { }
    
    protected override void TriggerChange()
    {
        // Consumes the one-shot guard raised before the initial design selection.
        if (_blockTriggerChange)
        {
            _blockTriggerChange = false;
            return;
        }
        
        base.TriggerChange();
    }
    
    public void SetDesign(BeatmapDesign? design)
    {
        // The change is triggered before anything is replaced, so this call can be the one
        // swallowed by the guard.
        TriggerChange();

        // Reset after the trigger so a freshly set design starts as unchanged, even after an edit
        // handler has set this to true.
        DesignChanged =  false;
        CurrentDesign = design;
        Engine.SetDesign(design!);
        _viewDesignEditor.SetDesign(design);
        _composeDesignEditor.SetDesign(design);
        // Compose and Scripting selectors are fully shown only while a design is present, and
        // dimmed to 0.3 otherwise.
        _buttons[DesignEditorView.Compose].FadeTo(design is not null ? 1f : 0.3f, 100);
        _buttons[DesignEditorView.Scripting].FadeTo(design is not null ? 1f : 0.3f, 100);
    }
}
