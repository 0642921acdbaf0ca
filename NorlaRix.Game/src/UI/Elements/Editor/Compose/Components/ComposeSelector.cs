/*
 * Builds the editor's compose toolbar and keeps its controls in step with the current note
 * selection. LeftContainer holds the select/compose mode buttons, the four hitsound buttons and
 * the hitsound group box; RightContainer holds the velocity slider, the volume slider and the lock
 * toggle. All note settings live in CurrentState, and each change replaces it through a
 * with-expression. UpdatedEvent tells every panel to show CurrentState again, and ApplyChangeEvent
 * tells outside listeners to write it to the selected notes. GetStateFromSelection fills
 * CurrentState from the selected notes and clears a "CanBeDetermined" flag for each field on which
 * they disagree. Load must run before the events, shortcuts or selection reads are used, because
 * every handler is subscribed there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Components;

public partial class ComposeSelector : Container
{
    /// <summary>
    /// Backing field for CurrentMode; it is only written through that setter, so each write raises
    /// ModeChanged.
    /// </summary>
    private ComposeSelectorMode _currentMode;

    /// <summary>
    /// Backing field for Locked; it is only written through that setter, so each write raises
    /// LockChanged.
    /// </summary>
    private bool _locked;

    /// <summary>
    /// Gap between panels, shared by both flow containers: 10 px across and none down.
    /// </summary>
    private readonly Vector2 _spacing = new(10, 0);

    /// <summary>
    /// This flag and the three below it are cleared by GetStateFromSelection when selected notes
    /// disagree on that field, and set again by a direct edit of the field. While a flag is false,
    /// its control shows "-" or no highlight instead of the value in CurrentState.
    /// </summary>
    private bool HitSoundCanBeDetermined { get; set; } = true;

    private bool HitSoundGroupCanBeDetermined { get; set; } = true;

    private bool NoteVelocityCanBeDetermined { get; set; } = true;

    private bool NoteVolumeCanBeDetermined { get; set; } = true;

    // Set while the sliders show a state, so showing it does not apply it to the selected notes.
    private bool _showingState;

    /// <summary>
    /// Starts at Default and is replaced whole on every edit, so a handler that reads it sees the
    /// state after the latest edit.
    /// </summary>
    public NoteStateApply CurrentState { get; private set; } = NoteStateApply.Default;

    /// <summary>
    /// The bindable from the constructor. The ModeChanged handler added at the end of Load writes
    /// each new mode into it, and nothing in this class reads it.
    /// </summary>
    public Bindable<ComposeSelectorMode> BindableComposeMode { get; }

    /// <summary>
    /// Private refresh channel. Each panel subscribes to it, and it is raised after edits,
    /// shortcuts, mode changes and selection reads, so any of these makes every control show
    /// CurrentState again.
    /// </summary>
    private event Action<NoteStateApply>? UpdatedEvent;

    /// <summary>
    /// Only stores the shared bindable. The containers and controls are built in Load, so
    /// RightContainer and LeftContainer stay null until then.
    /// </summary>
    public ComposeSelector(Bindable<ComposeSelectorMode> composeMode)
    {
        BindableComposeMode = composeMode;
    }

    /// <summary>
    /// The setter does not compare with the old value, so setting the same mode again still raises
    /// ModeChanged and resets CurrentState.
    /// </summary>
    public ComposeSelectorMode CurrentMode
    {
        get => _currentMode;
        set
        {
            _currentMode = value;
            ModeChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// As with CurrentMode, every write raises LockChanged even if the value is unchanged, which
    /// the lock buttons use to refresh their highlights.
    /// </summary>
    public bool Locked
    {
        get => _locked;
        set
        {
            _locked = value;
            LockChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Right-anchored row that grows with its children; in call order it gets the velocity panel,
    /// then the volume panel, then the lock panel.
    /// </summary>
    public FillFlowContainer RightContainer { get; private set; }

    /// <summary>
    /// Left-anchored row that gets the mode panel, the hitsound panel and the group panel, in that
    /// order.
    /// </summary>
    public FillFlowContainer LeftContainer { get; private set; }

    /// <summary>
    /// Builds the layout and subscribes every handler. Because FillFlowContainer places children in
    /// order, the order of the Load* calls below sets both the panel order and the order in which
    /// their handlers run.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        // Matches the 80 px height of each panel and of both rows.
        Height = 80;

        RelativeSizeAxes = Axes.X;

        Padding = new MarginPadding { Horizontal = 10 };

        Y = 10;

        // Anchored and originated at CentreRight, so it grows leftwards from the right padding
        // edge as panels are added.
        RightContainer = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Direction = FillDirection.Horizontal,
            Spacing = _spacing,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight
        };

        // Anchored at CentreLeft, so it grows rightwards from the left padding edge.
        LeftContainer = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Direction = FillDirection.Horizontal,
            Spacing = _spacing,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft
        };

        // Both rows must be added before the Load* helpers run, since the helpers add their panels
        // to them.
        AddInternal(LeftContainer);

        AddInternal(RightContainer);

        // Each helper reads CurrentState while it is still Default, so every control is seeded
        // with the Default values.
        LoadComposeModes();

        LoadNoteHitsounds();

        LoadNoteGroups();

        LoadNoteVelocity();

        LoadHitSoundVolume();

        LoadLockButton();

        // Subscribed after every Load* helper so that each helper's own ModeChanged handler runs
        // before this one resets the state; the reset then pushes Default through UpdatedEvent and
        // refreshes every control.
        ModeChanged += mode =>
        {
            CurrentState = NoteStateApply.Default;
            BindableComposeMode.Value = mode;
            UpdatedEvent?.Invoke(CurrentState);
        };

        // Raises ModeChanged once at load, which resets CurrentState to Default, pushes Selecting
        // into the shared bindable and sets the initial button highlights.
        CurrentMode = ComposeSelectorMode.Selecting;
    }

    /// <summary>
    /// Subscribed to by the Load* helpers. Outside code that subscribes after Load runs after all
    /// of them.
    /// </summary>
    public event Action<ComposeSelectorMode>? ModeChanged;

    /// <summary>
    /// Raised by every write to Locked, including the Ctrl+Space toggle and the unlock that happens
    /// when compose mode is entered.
    /// </summary>
    public event Action<bool>? LockChanged;

    /// <summary>
    /// Carries the whole CurrentState, not only the field that changed, so a listener gets every
    /// value at once, including ones a mixed selection left undetermined.
    /// </summary>
    public event Action<NoteStateApply>? ApplyChangeEvent;

    /// <summary>
    /// Volume slider and text box, bound to one BindableFloat limited to 0..1. A change of the
    /// bindable raises ApplyChangeEvent, except one made while showing a state.
    /// </summary>
    private void LoadHitSoundVolume()
    {
        // An overlay that is invisible at first. Its depth of -1 draws it in front of the slider
        // and text box, and the ModeChanged handler below fades it in while composing.
        var box = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Colour = GameColors.Background,
            Alpha = 0
        };

        // Seeded from CurrentState before ModeChanged has run, so it starts at the Default volume.
        var current = new BindableFloat(CurrentState.HitSoundVolume)
        {
            MinValue = 0,
            MaxValue = 1
        };

        // Shares the bindable with the text box, so dragging the slider goes through the same
        // change handlers as a committed text entry.
        var slider = new DDSliderBar<float>
        {
            Width = 140,
            Height = 20,
            X = 15,
            Y = 22.5f,
            Origin = Anchor.CentreLeft,
            Current = current
        };

        // CommitOnFocusLost makes clicking away also commit the typed value; the velocity box does
        // not set it.
        var textBox = new NorlaRixTextBox
        {
            Width = 100,
            Height = 40,
            X = 160,
            Margin = new MarginPadding { Right = 5 },
            Y = 22.5f,
            Origin = Anchor.CentreLeft,
            Text = current.Value.ToString(CultureInfo.InvariantCulture),
            CommitOnFocusLost = true
        };

        textBox.OnTextChanged = () =>
        {
            // Only recolours the border to show whether the text parses; the value changes on
            // commit.
            textBox.BorderColour = float.TryParse(textBox.Text, CultureInfo.InvariantCulture, out _)
                ? Colour4.LimeGreen
                : Colour4.Red;
        };

        textBox.OnCommit += (_, _) =>
        {
            // Unparsable text keeps the current value; parsed text is clamped, so "1.7" becomes 1
            // and "-3" becomes 0.
            current.Value = Math.Clamp(
                float.TryParse(textBox.Text, CultureInfo.InvariantCulture, out var outValue) ? outValue : current.Value,
                current.MinValue,
                current.MaxValue);

            // Needed because a commit that leaves the value unchanged (for example "abc", or "5"
            // when the value is already 1) raises no change notification, so without this line the
            // raw text would stay in the box.
            textBox.Text = Math.Round(current.Value, 2).ToString(CultureInfo.InvariantCulture);
        };

        // Runs immediately because of the true argument, so the box shows the value rounded to two
        // places, e.g. 0.456 shows as "0.46".
        current.BindValueChanged(value => { textBox.Text = Math.Round(value.NewValue, 2).ToString(CultureInfo.InvariantCulture); }, true);

        // Runs immediately at load as well, so ApplyChangeEvent and UpdatedEvent fire once during
        // construction with the Default state. Setting the value marks it as determined again
        // before the controls refresh.
        current.BindValueChanged(value =>
        {
            CurrentState = CurrentState with { HitSoundVolume = value.NewValue };
            if (!_showingState)
                ApplyChangeEvent?.Invoke(CurrentState);
            NoteVolumeCanBeDetermined = true;
            // The nested UpdatedEvent reaches this panel's own handler, which sets the same value
            // again, so no further notification and no loop follows.
            UpdatedEvent?.Invoke(CurrentState);
        }, true);

        // Registered without an immediate run. It only rewrites the text after each change.
        current.BindValueChanged(value =>
        {
            if (value.NewValue < current.MinValue)
                current.Value = 0;

            else if (value.NewValue > current.MaxValue)
                current.Value = 1;

            textBox.Text = Math.Round(current.Value, 2).ToString(CultureInfo.InvariantCulture);
        }, false);

        // Panel layout: a background box behind everything, the slider and text box, the overlay,
        // a white rule 25 px above the top, and the title.
        RightContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                slider,
                textBox,
                box,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.NoteVolume,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Margin = new MarginPadding { Horizontal = 5 },
                    Y = -2.5f
                }
            ]
        });

        ModeChanged += mode =>
        {
            // Covers the panel with a 60% background-coloured box while composing, and fades it
            // out over 100 ms otherwise.
            box.FadeTo(mode == ComposeSelectorMode.Composing ? 0.6f : 0, 100);

            // Drops focus so that a text box hidden behind the overlay cannot keep taking typed
            // input.
            if (textBox.HasFocus)
                GetContainingInputManager().ChangeFocus(null);
        };

        UpdatedEvent += state =>
        {
            // Setting the same value again does not notify the bindable, so text left as "-" stays
            // until the value actually changes.
            _showingState = true;
            if (NoteVolumeCanBeDetermined)
                current.Value = state.HitSoundVolume;

            else
            {
                // A mixed selection resets the slider to the default before the text shows "-".
                current.Value = NoteStateApply.Default.HitSoundVolume;
                textBox.Text = "-";
            }
            _showingState = false;
        };
    }

    /// <summary>
    /// Velocity slider and text box, wired the same way as the volume panel but limited to 0.1..10.
    /// </summary>
    private void LoadNoteVelocity()
    {
        // The velocity panel's overlay, faded in while composing like the one for volume.
        var box = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Colour = GameColors.Background,
            Alpha = 0
        };

        // A value of 0.05 entered through the box is clamped to 0.1 on commit.
        var current = new BindableFloat(CurrentState.Velocity)
        {
            MinValue = 0.1f,
            MaxValue = 10
        };

        var slider = new DDSliderBar<float>
        {
            Width = 140,
            Height = 20,
            X = 15,
            Y = 22.5f,
            Origin = Anchor.CentreLeft,
            Current = current
        };

        // Unlike the volume box, this one has no CommitOnFocusLost, so leaving it without pressing
        // Enter does not apply the typed value.
        var textBox = new NorlaRixTextBox
        {
            Width = 100,
            Height = 40,
            X = 160,
            Margin = new MarginPadding { Right = 5 },
            Y = 22.5f,
            Origin = Anchor.CentreLeft,
            Text = current.Value.ToString(CultureInfo.InvariantCulture)
        };

        // The border only shows whether the text parses; a value outside 0.1..10 still shows green
        // and is clamped on commit.
        textBox.OnTextChanged = () =>
        {
            textBox.BorderColour = float.TryParse(textBox.Text, CultureInfo.InvariantCulture, out _)
                ? Colour4.LimeGreen
                : Colour4.Red;
        };

        // Works like the volume commit: for example "25" becomes 10 and "abc" keeps the current
        // velocity, and the next line then rewrites the text.
        textBox.OnCommit += (_, _) =>
        {
            current.Value = Math.Clamp(
                float.TryParse(textBox.Text, CultureInfo.InvariantCulture, out var outValue) ? outValue : current.Value,
                current.MinValue,
                current.MaxValue);

            textBox.Text = Math.Round(current.Value, 2).ToString(CultureInfo.InvariantCulture);
        };

        // Shows the velocity rounded to two places, e.g. 1.234 becomes "1.23".
        current.BindValueChanged(value => { textBox.Text = Math.Round(value.NewValue, 2).ToString(CultureInfo.InvariantCulture); }, true);

        // Records the new velocity and applies it unless a state is only being shown, then marks
        // velocity as determined and refreshes every panel.
        current.BindValueChanged(value =>
        {
            CurrentState = CurrentState with { Velocity = value.NewValue };
            if (!_showingState)
                ApplyChangeEvent?.Invoke(CurrentState);
            NoteVelocityCanBeDetermined = true;
            UpdatedEvent?.Invoke(CurrentState);
        }, true);

        current.BindValueChanged(value =>
        {
            if (value.NewValue < current.MinValue)
                current.Value = 0.1f;

            else if (value.NewValue > current.MaxValue)
                current.Value = 10;

            textBox.Text = Math.Round(current.Value, 2).ToString(CultureInfo.InvariantCulture);
        }, false);

        // Same layout as the volume panel, titled with the velocity string.
        RightContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                slider,
                textBox,
                box,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.NoteVelocity,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Margin = new MarginPadding { Horizontal = 5 },
                    Y = -2.5f
                }
            ]
        });

        // Fades the overlay in while composing and drops focus from this text box.
        ModeChanged += mode =>
        {
            box.FadeTo(mode == ComposeSelectorMode.Composing ? 0.6f : 0, 100);

            if (textBox.HasFocus)
                GetContainingInputManager().ChangeFocus(null);
        };

        UpdatedEvent += state =>
        {
            // Unlike the volume panel, a mixed selection leaves the slider where it is and only
            // shows "-".
            _showingState = true;
            if (NoteVelocityCanBeDetermined)
                current.Value = state.Velocity;

            else
                textBox.Text = "-";
            _showingState = false;
        };
    }

    /// <summary>
    /// Turns a selection into one shared state. The first note sets the reference values, and each
    /// later note is compared with them, not with the note before. A field that differs clears its
    /// flag but keeps the first note's value. For example, velocities 1, 1, 2 leave Velocity at 1
    /// with NoteVelocityCanBeDetermined false, so the box shows "-". Only UpdatedEvent is raised
    /// here.
    /// </summary>
    [SuppressMessage("ReSharper", "VariableLengthShouldMatchDecimalPlaces")]
    public void GetStateFromSelection(List<IEditorNote> notes)
    {
        // The flags are reset first, because a previous selection may have cleared them.
        NoteVolumeCanBeDetermined = true;
        NoteVelocityCanBeDetermined = true;
        HitSoundCanBeDetermined = true;
        HitSoundGroupCanBeDetermined = true;

        // An empty selection shows Default with every value treated as determined.
        if (notes.Count == 0)
        {
            CurrentState = NoteStateApply.Default;
            UpdatedEvent?.Invoke(CurrentState);
            return;
        }

        // Marks that the first note supplies the reference values instead of being compared.
        var firstIteration = true;

        // Default is only a starting value; the first loop pass always replaces it.
        var state = NoteStateApply.Default;

        foreach (var note in notes)
        {
            // Velocity comes from Speed in every branch, so start, end and whole-note selections
            // all compare the same speed.
            var hitObject = note.HitObject;

            // Notes that are not LongNoteEditorSprite are read as Head, so start values are used
            // for plain notes.
            switch (note is LongNoteEditorSprite { CurrentSelectedState: var selectedState } ? selectedState : LongNoteEditorSprite.SelectedState.Head)
            {
                // The head of a long note, or any plain note, is read through its start hitsound
                // fields.
                case LongNoteEditorSprite.SelectedState.Head:
                {
                    if (firstIteration)
                        state = new NoteStateApply
                        {
                            Velocity = hitObject.Speed,
                            HitSoundVolume = hitObject.StartHitSoundVolume,
                            HitSoundGroup = hitObject.StartHitSoundGroup,
                            HitSound = hitObject.StartHitSound
                        };
                    else
                    {
                        // Float values are compared exactly, so 1.0 and 1.0000001 count as
                        // different and the box shows "-".
                        if (state.Velocity != hitObject.Speed)
                            NoteVelocityCanBeDetermined = false;

                        if (state.HitSoundVolume != hitObject.StartHitSoundVolume)
                            NoteVolumeCanBeDetermined = false;

                        if (state.HitSoundGroup != hitObject.StartHitSoundGroup)
                            HitSoundGroupCanBeDetermined = false;

                        if (state.HitSound != hitObject.StartHitSound)
                            HitSoundCanBeDetermined = false;
                    }

                    break;
                }

                // Only the tail is selected, so the end hitsound fields are used as the reference
                // or for the comparison.
                case LongNoteEditorSprite.SelectedState.Tail:
                {
                    if (firstIteration)
                        state = new NoteStateApply
                        {
                            Velocity = hitObject.Speed,
                            HitSoundVolume = hitObject.EndHitSoundVolume,
                            HitSoundGroup = hitObject.EndHitSoundGroup,
                            HitSound = hitObject.EndHitSound
                        };
                    else
                    {
                        if (state.Velocity != hitObject.Speed)
                            NoteVelocityCanBeDetermined = false;

                        if (state.HitSoundVolume != hitObject.EndHitSoundVolume)
                            NoteVolumeCanBeDetermined = false;

                        if (state.HitSoundGroup != hitObject.EndHitSoundGroup)
                            HitSoundGroupCanBeDetermined = false;

                        if (state.HitSound != hitObject.EndHitSound)
                            HitSoundCanBeDetermined = false;
                    }

                    break;
                }

                // With a whole long note selected, its start and end must both equal the first
                // note's values. The first note is only sampled at its start, so its own end
                // values are never checked.
                case LongNoteEditorSprite.SelectedState.All:
                {
                    if (firstIteration)
                        state = new NoteStateApply
                        {
                            Velocity = hitObject.Speed,
                            HitSoundVolume = hitObject.StartHitSoundVolume,
                            HitSoundGroup = hitObject.StartHitSoundGroup,
                            HitSound = hitObject.StartHitSound
                        };
                    else
                    {
                        if (state.Velocity != hitObject.Speed)
                            NoteVelocityCanBeDetermined = false;

                        if (state.HitSoundVolume != hitObject.StartHitSoundVolume || state.HitSoundVolume != hitObject.EndHitSoundVolume)
                            NoteVolumeCanBeDetermined = false;

                        if (state.HitSoundGroup != hitObject.StartHitSoundGroup || state.HitSoundGroup != hitObject.EndHitSoundGroup)
                            HitSoundGroupCanBeDetermined = false;

                        if (state.HitSound != hitObject.StartHitSound || state.HitSound != hitObject.EndHitSound)
                            HitSoundCanBeDetermined = false;
                    }

                    break;
                }

                // Reached only by a SelectedState value outside the three handled cases.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Cleared after the first note whatever its branch, so every later note is compared.
            firstIteration = false;
        }

        // Holds the first note's values even for fields marked undetermined; the controls decide
        // from the flags whether to show them or "-".
        CurrentState = state;
        UpdatedEvent?.Invoke(CurrentState);
    }

    /// <summary>
    /// Hitsound group text box. Each parsed edit applies at once, so typing "12" applies 1 and then
    /// 12.
    /// </summary>
    private void LoadNoteGroups()
    {
        // Overlay for the group panel, shown while composing.
        var box = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Colour = GameColors.Background,
            Alpha = 0
        };

        // Given no width here; the width is set when its container finishes loading, further down.
        var textBox = new NorlaRixTextBox
        {
            Height = 40,
            PlaceholderText = EditorStrings.HitsoundGroup,
            Text = CurrentState.HitSoundGroup.ToString()
        };

        textBox.OnTextChanged = () =>
        {
            // Clearing the box writes "0", which runs this handler again and applies group 0.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "0";
                return;
            }

            // Text that is not an integer, e.g. "-" or "abc", is replaced with the current group.
            // Negative integers are accepted here.
            if (!int.TryParse(textBox.Text, out var value))
            {
                textBox.Text = CurrentState.HitSoundGroup.ToString();
                return;
            }

            // Every integer that parses is applied at once, and the flag is set true because the
            // user has now picked one group for the whole selection.
            CurrentState = CurrentState with { HitSoundGroup = value };
            HitSoundGroupCanBeDetermined = true;
            // ApplyChangeEvent runs before UpdatedEvent, so the tooltip handler below sets the
            // file name and the "N/A" handler then replaces it.
            ApplyChangeEvent?.Invoke(CurrentState);
            UpdatedEvent?.Invoke(CurrentState);
        };

        // Commit only runs the change handler again, so pressing Enter applies the current text a
        // second time and does not parse it any other way.
        textBox.OnCommit += (_, _) => { textBox.OnTextChanged?.Invoke(); };

        // The tooltip shows the sample file that would play, built from the hitsound's file name
        // and the group number.
        ApplyChangeEvent += apply => { textBox.TooltipText = $"{apply.HitSound.GetFileName()}-{apply.HitSoundGroup}.wav"; };

        // The text is rewritten from the state, so typing "007" is applied as 7 and then shown as
        // "7"; a mixed selection shows "-".
        UpdatedEvent += apply => { textBox.Text = HitSoundGroupCanBeDetermined ? apply.HitSoundGroup.ToString() : "-"; };

        // Added after the ApplyChangeEvent handler. Setups that raise both events do so in varying
        // orders, so whether "N/A" or the file name is left depends on which event fires last.
        UpdatedEvent += _ => { textBox.TooltipText = "N/A"; };

        // The 5 px margin and the 10 px subtracted from the width when it loads keep the text box
        // inside the rounded panel.
        var textBoxContainer = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Margin = new MarginPadding(5),
            Child = textBox
        };

        // Same panel layout as the sliders, titled with the hitsound group string.
        LeftContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                textBoxContainer,
                box,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.HitsoundGroup,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Margin = new MarginPadding { Horizontal = 5 },
                    Y = -2.5f
                }
            ]
        });

        // The text box width comes from its container's laid-out width minus 10, so it is only
        // known once that container has loaded.
        textBoxContainer.OnLoadComplete += drawable => { textBox.Width = drawable.DrawWidth - 10; };

        // Fades the overlay in while composing and drops focus from the group box, as the slider
        // panels do.
        ModeChanged += mode =>
        {
            box.FadeTo(mode == ComposeSelectorMode.Composing ? 0.6f : 0, 100);

            if (textBox.HasFocus)
                GetContainingInputManager().ChangeFocus(null);
        };
    }

    /// <summary>
    /// Builds the four hitsound buttons in a row; clicking one sets that hitsound for the
    /// selection.
    /// </summary>
    private void LoadNoteHitsounds()
    {
        var normalSelector = GenerateHitsoundButton(NoteHitSound.Normal.GetIcon(), NoteHitSound.Normal);
        var whistleSelector = GenerateHitsoundButton(NoteHitSound.Snare.GetIcon(), NoteHitSound.Snare);
        var clapSelector = GenerateHitsoundButton(NoteHitSound.Clap.GetIcon(), NoteHitSound.Clap);
        var finishSelector = GenerateHitsoundButton(NoteHitSound.Final.GetIcon(), NoteHitSound.Final);

        // Lays out the buttons and dividers from left to right with a 5 px gap and 5 px padding.
        var selectorContainer = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 50,
            Padding = new MarginPadding(5),
            Direction = FillDirection.Horizontal,
            Spacing = new Vector2(5, 0)
        };

        // Counts the buttons so that the last one gets no divider after it.
        var currentIndex = 0;

        // Puts a thin divider after each button except the fourth (index 3).
        foreach (var selector in new[] { normalSelector, whistleSelector, clapSelector, finishSelector })
        {
            selectorContainer.Add(selector);

            if (currentIndex != 3)
                selectorContainer.Add(new Box
                {
                    RelativeSizeAxes = Axes.Y,
                    Width = 1,
                    Alpha = 0.5f
                });

            currentIndex++;
        }

        // Overlay that covers the hitsound buttons while composing.
        var box = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Colour = GameColors.Background,
            Alpha = 0
        };

        // Same panel layout, titled with the hit sounds string.
        LeftContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                selectorContainer,
                box,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.HitSounds,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -2.5f
                }
            ]
        });

        // No focus drop here, because this panel has no text box.
        ModeChanged += mode => { box.FadeTo(mode == ComposeSelectorMode.Composing ? 0.6f : 0, 100); };
    }

    /// <summary>
    /// Builds a 40×40 button for one hitsound. Its background is faint (0.1) when that hitsound is
    /// the current, determined value, and brighter (0.3) on hover.
    /// </summary>
    private FlexContainer GenerateHitsoundButton(IconUsage icon, NoteHitSound hitSound)
    {
        // The background box starts invisible and sits behind the icon, which gives the icon a
        // higher depth.
        var button = new FlexContainer
        {
            Width = 40,
            Height = 40,
            X = 10,
            TooltipText = hitSound.GetLabel(),
            Y = 0,
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = icon,
                    Size = new Vector2(25),
                    Depth = 2,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre
                }
            }
        };

        // A click applies this hitsound and marks it as determined, so after a mixed selection the
        // chosen button becomes highlighted.
        button.OnClickEvent += _ =>
        {
            CurrentState = CurrentState with { HitSound = hitSound };
            HitSoundCanBeDetermined = true;
            ApplyChangeEvent?.Invoke(CurrentState);
            UpdatedEvent?.Invoke(CurrentState);
        };

        // Children[0] is the background Box declared first in the initialiser.
        var background = button.Children.OfType<Box>().First();

        // A duration of 0 makes the hover highlight appear at once, while leaving fades over 100
        // ms.
        button.OnHoverEvent += _ => { background.FadeTo(0.3f, 0); };
        button.OnHoverLostEvent += _ =>
        {
            // Checks IsHovered again because hover can return before the fade. A mixed selection
            // shows no highlight on any button.
            background.FadeTo(
                background.IsHovered
                    ? 0.3f
                    : CurrentState.HitSound == hitSound
                        ? HitSoundCanBeDetermined ? 0.1f : 0
                        : 0,
                100);
        };

        // After any refresh, only the button whose hitsound equals CurrentState.HitSound shows the
        // 0.1 highlight, and only while the hitsound is determined.
        UpdatedEvent += apply => { background.FadeTo(apply.HitSound == hitSound ? HitSoundCanBeDetermined ? 0.1f : 0 : 0, 100); };

        return button;
    }

    /// <summary>
    /// Builds the select and compose buttons. Clicking either sets CurrentMode, and the ModeChanged
    /// handler at the end highlights the active one.
    /// </summary>
    private void LoadComposeModes()
    {
        var selectButton = new FlexContainer
        {
            Width = 40,
            Height = 40,
            X = 10,
            Y = 0,
            Masking = true,
            CornerRadius = 10,
            TooltipText = EditorStrings.Select,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.MousePointer,
                    Size = new Vector2(25),
                    Depth = 1,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre
                }
            ]
        };

        // Index 0 is the background Box, the first child in the initialiser.
        var selectButtonBackground = (Box)selectButton.Children[0];

        // Setting CurrentMode always raises ModeChanged, even if the mode is unchanged, so
        // clicking Select again also resets CurrentState to Default.
        selectButton.OnClickEvent += _ => { CurrentMode = ComposeSelectorMode.Selecting; };

        // The hover highlight appears at once; leaving falls back to 0.1 if this mode is active,
        // otherwise to 0.
        selectButton.OnHoverEvent += _ => { selectButtonBackground.FadeTo(0.3f, 0); };
        selectButton.OnHoverLostEvent += _ =>
        {
            // Same hover-leave rule as the hitsound buttons, but the resting highlight depends on
            // whether Selecting is the current mode.
            selectButtonBackground.FadeTo(selectButtonBackground.IsHovered ? 0.3f : CurrentMode == ComposeSelectorMode.Selecting ? 0.1f : 0, 100);
        };

        var composeButton = new FlexContainer
        {
            Width = 40,
            Height = 40,
            X = 10,
            Y = 0,
            Masking = true,
            CornerRadius = 10,
            TooltipText = EditorStrings.Compose,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.PencilAlt,
                    Size = new Vector2(25),
                    Depth = 2,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre
                }
            ]
        };

        // Finds the background as the first Box child, the same box the select button reaches by
        // index.
        var composeButtonBackground = composeButton.Children.OfType<Box>().First();

        // Entering compose mode also fades in every overlay and forces Locked to false through the
        // lock panel's handler.
        composeButton.OnClickEvent += _ => { CurrentMode = ComposeSelectorMode.Composing; };

        composeButton.OnHoverEvent += _ => { composeButtonBackground.FadeTo(0.3f, 0); };
        composeButton.OnHoverLostEvent += _ =>
        {
            // Resting highlight is 0.1 while Composing is the current mode, otherwise 0.
            composeButtonBackground.FadeTo(composeButtonBackground.IsHovered ? 0.3f : CurrentMode == ComposeSelectorMode.Composing ? 0.1f : 0, 100);
        };

        // Places select, a 2 px divider and compose in a row.
        var modeSelector = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 50,
            Padding = new MarginPadding(5),
            Direction = FillDirection.Horizontal,
            Spacing = new Vector2(5, 0),
            Children =
            [
                selectButton,
                new Box
                {
                    RelativeSizeAxes = Axes.Y,
                    Width = 2,
                    Alpha = 0.5f
                },
                composeButton
            ]
        };

        // The mode panel gets no overlay, so these buttons stay usable in compose mode.
        LeftContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                modeSelector,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Depth = 1,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.Mode,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -2.5f
                }
            ]
        });

        // Keeps exactly one mode button highlighted after each mode change, whatever the hover
        // state.
        ModeChanged += mode =>
        {
            composeButtonBackground.FadeTo(mode == ComposeSelectorMode.Composing ? 0.1f : 0, 100);
            selectButtonBackground.FadeTo(mode == ComposeSelectorMode.Selecting ? 0.1f : 0, 100);
        };
    }

    /// <summary>
    /// Builds the lock and unlock buttons. Each click writes Locked, and the LockChanged handler
    /// highlights the matching button.
    /// </summary>
    private void LoadLockButton()
    {
        var lockButton = new FlexContainer
        {
            Width = 40,
            Height = 40,
            X = 10,
            Y = 0,
            Masking = true,
            CornerRadius = 10,
            TooltipText = EditorStrings.LockNoteMovements,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Lock,
                    Size = new Vector2(25),
                    Depth = 1,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre
                }
            ]
        };

        // Index 0 is the background Box of the lock button.
        var lockButtonBackground = (Box)lockButton.Children[0];

        // Setting Locked raises LockChanged, which moves the highlight from Unlock to Lock.
        lockButton.OnClickEvent += _ => { Locked = true; };

        lockButton.OnHoverEvent += _ => { lockButtonBackground.FadeTo(0.3f, 0); };
        // Resting highlight is 0.1 only while Locked is true.
        lockButton.OnHoverLostEvent += _ => { lockButtonBackground.FadeTo(lockButtonBackground.IsHovered ? 0.3f : Locked ? 0.1f : 0, 100); };

        var unlockButton = new FlexContainer
        {
            Width = 40,
            Height = 40,
            X = 10,
            Y = 0,
            Masking = true,
            CornerRadius = 10,
            TooltipText = EditorStrings.UnlockNoteMovements,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.LockOpen,
                    Size = new Vector2(25),
                    Depth = 2,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre
                }
            ]
        };

        // The unlock button's background, found as its first Box child.
        var unlockButtonBackground = unlockButton.Children.OfType<Box>().First();

        // Clears the lock, which moves the highlight back to Unlock.
        unlockButton.OnClickEvent += _ => { Locked = false; };

        unlockButton.OnHoverEvent += _ => { unlockButtonBackground.FadeTo(0.3f, 0); };
        // The mirror of the lock button: resting highlight is 0.1 only while Locked is false.
        unlockButton.OnHoverLostEvent += _ => { unlockButtonBackground.FadeTo(unlockButtonBackground.IsHovered ? 0.3f : !Locked ? 0.1f : 0, 100); };

        var lockContainer = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 50,
            Padding = new MarginPadding(5),
            Direction = FillDirection.Horizontal,
            Spacing = new Vector2(5, 0),
            Children =
            [
                lockButton,
                new Box
                {
                    RelativeSizeAxes = Axes.Y,
                    Width = 2,
                    Alpha = 0.5f
                },
                unlockButton
            ]
        };

        // Overlay shown while composing; its depth of -1 draws it over the buttons even though it
        // is listed before them.
        var box = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Colour = GameColors.Background,
            Alpha = 0
        };

        // Added after the two slider panels, so it ends up rightmost in the right-hand row.
        RightContainer.Add(new Container
        {
            AutoSizeAxes = Axes.X,
            Height = 80,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Background
                },
                box,
                lockContainer,
                new Box
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 1,
                    Width = 0.9f,
                    Depth = 1,
                    Colour = Colour4.White,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -25
                },
                new SpriteText
                {
                    Text = EditorStrings.Lock,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Y = -2.5f
                }
            ]
        });

        // Only one of Lock and Unlock is highlighted at a time.
        LockChanged += locked => { unlockButtonBackground.FadeTo(locked ? 0f : 0.1f, 100); lockButtonBackground.FadeTo(locked ? 0.1f : 0, 100); };
        ModeChanged += mode =>
        {
            box.FadeTo(mode == ComposeSelectorMode.Composing ? 0.6f : 0, 100);

            // Entering compose mode always unlocks note movement.
            if (mode is ComposeSelectorMode.Composing)
                Locked = false;
        };
        // Raises LockChanged once at load, so the Unlock button starts highlighted.
        Locked = false;
    }

    /// <summary>
    /// Up and Down step a focused numeric text box by 1, or by 10 with Shift. They pass through
    /// OnTextChanged, so the group box applies the value at once, while slider boxes only recolour
    /// until commit.
    /// </summary>
    protected override bool OnKeyDown(KeyDownEvent e)
    {
        // Only Up and Down are handled here. For example a volume box showing "0.5" becomes "1.5"
        // on Up and is clamped to 1 on commit, while the group box showing "0" becomes "-1" on
        // Down and applies it at once.
        switch (e.Key)
        {
            case Key.Up:

                if (GetContainingInputManager().FocusedDrawable is NorlaRixTextBox down
                    && float.TryParse(down.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                {
                    // Written back invariant, as the boxes parse it.
                    down.Text = (value + (e.ShiftPressed ? 10 : 1)).ToString(CultureInfo.InvariantCulture);
                    // Changing the text in code does not run the box's change handler here, so it
                    // is invoked directly to update the border or apply the group.
                    down.OnTextChanged?.Invoke();
                }

                break;

            case Key.Down:

                if (GetContainingInputManager().FocusedDrawable is NorlaRixTextBox up
                    && float.TryParse(up.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var value2))
                {
                    // The Down case subtracts 1, or 10 with Shift, and writes the result back the
                    // same way.
                    up.Text = (value2 - (e.ShiftPressed ? 10 : 1)).ToString(CultureInfo.InvariantCulture);
                    up.OnTextChanged?.Invoke();
                }

                break;
        }

        // The base result is always returned, so this override never marks a key as used on its
        // own.
        return base.OnKeyDown(e);
    }

    /// <summary>
    /// Editor shortcuts, returning true when the key was used. Q/W/E/R set the hitsound and
    /// Ctrl+Space toggles the lock. Up/T and Down/G step velocity by 0.1 with Ctrl, volume by 0.1
    /// with Shift, or the group by 1 with no modifier. Each change raises UpdatedEvent before
    /// ApplyChangeEvent.
    /// </summary>
    public bool KeyShortcuts(KeyDownEvent e)
    {
        // Each handled case raises UpdatedEvent first. The slider panels then set their values
        // while _showingState is true, so only the explicit ApplyChangeEvent that follows applies
        // the change.
        switch (e.Key)
        {
            case Key.Q:

                // Shift+Q returns false so the caller can use it for another shortcut; W, E and R
                // do the same.
                if (e.ShiftPressed)
                    return false;

                // Unlike a button click, this shortcut leaves HitSoundCanBeDetermined as it is.
                CurrentState = CurrentState with { HitSound = NoteHitSound.Normal };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;

            case Key.W:

                if (e.ShiftPressed)
                    return false;

                CurrentState = CurrentState with { HitSound = NoteHitSound.Snare };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;

            case Key.E:

                if (e.ShiftPressed)
                    return false;

                CurrentState = CurrentState with { HitSound = NoteHitSound.Clap };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;

            case Key.R:

                if (e.ShiftPressed)
                    return false;

                CurrentState = CurrentState with { HitSound = NoteHitSound.Final };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;

            case Key.Space:

                // Space without Ctrl breaks out of the switch and returns false.
                if (e.ControlPressed)
                {
                    Locked = !Locked;
                    return true;
                }

                break;
            case Key.Up:
            case Key.T:

                // Ctrl is checked before Shift, so Ctrl+Shift+Up changes velocity, not volume.
                if (e.ControlPressed)
                {
                    // Clamped to the velocity slider's range of 0.1..10; for example, 9.95 goes to
                    // 10.
                    CurrentState = CurrentState with { Velocity = Math.Clamp(CurrentState.Velocity + 0.1f, 0.1f, 10) };
                    UpdatedEvent?.Invoke(CurrentState);
                    ApplyChangeEvent?.Invoke(CurrentState);
                    return true;
                }

                if (e.ShiftPressed)
                {
                    // Volume steps by 0.1 within 0..1; for example 0.95 goes to 1 and stays at 1
                    // on a further press.
                    CurrentState = CurrentState with { HitSoundVolume = Math.Clamp(CurrentState.HitSoundVolume + 0.1f, 0, 1) };
                    UpdatedEvent?.Invoke(CurrentState);
                    ApplyChangeEvent?.Invoke(CurrentState);
                    return true;
                }

                // With no modifier the group goes up by 1 and has no upper limit.
                CurrentState = CurrentState with { HitSoundGroup = CurrentState.HitSoundGroup + 1 };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;
            case Key.Down:
            case Key.G:

                if (e.ControlPressed)
                {
                    // Velocity steps down by 0.1 but never below 0.1; for example 0.15 goes to
                    // 0.1.
                    CurrentState = CurrentState with { Velocity = Math.Clamp(CurrentState.Velocity - 0.1f, 0.1f, 10) };
                    UpdatedEvent?.Invoke(CurrentState);
                    ApplyChangeEvent?.Invoke(CurrentState);
                    return true;
                }

                if (e.ShiftPressed)
                {
                    // Volume steps down by 0.1 but never below 0; for example 0.05 goes to 0.
                    CurrentState = CurrentState with { HitSoundVolume = Math.Clamp(CurrentState.HitSoundVolume - 0.1f, 0, 1) };
                    UpdatedEvent?.Invoke(CurrentState);
                    ApplyChangeEvent?.Invoke(CurrentState);
                    return true;
                }

                // The group never goes below 0 from this key; a group of 0 stays 0.
                CurrentState = CurrentState with { HitSoundGroup = CurrentState.HitSoundGroup < 1 ? 0 : CurrentState.HitSoundGroup - 1 };
                UpdatedEvent?.Invoke(CurrentState);
                ApplyChangeEvent?.Invoke(CurrentState);
                return true;
        }

        return false;
    }
}
