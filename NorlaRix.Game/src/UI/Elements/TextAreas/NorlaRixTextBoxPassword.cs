/*
 * Text box for password entry that draws each typed character as a small rounded pill instead of
 * its glyph, and fades in a lock icon while caps lock is on and the box has focus. Focus gain and
 * loss toggle an orange border, raise FocusChanged, and re-check the caps state. OnTextChanged
 * fires on each user insert or removal and on the Ctrl clear shortcut. The nested caret slides and
 * resizes toward each new position and pulses its opacity from the resolved AudioManager. _warning
 * is created in Load, so focus and key handling rely on Load having run first.
 */
using System;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements.TextAreas;

public partial class NorlaRixTextBoxPassword : BasicTextBox, IHasTooltip, ITabbableDrawable
{
    /// <summary>
    /// A single delegate property, so plain assignment replaces any earlier handler while += chains
    /// another; invoked before the base text-change handling.
    /// </summary>
    public Action OnTextChanged { get; set; }
    /// <summary>
    /// Raised with true on focus and false on focus loss, before the base class handles the event.
    /// </summary>
    public event Action<bool> FocusChanged;
    /// <summary>
    /// Init-only, so it is fixed at construction; CreateCaret copies the resulting SelectionColour
    /// into the caret.
    /// </summary>
    public Colour4 HighlightColour { get; init; } = GameColors.Secondary;

    /// <summary>
    /// Null until Load adds it, so UpdateCapsWarning must not run before Load.
    /// </summary>
    private SpriteIcon _warning;
    public bool EntryPoint { get; set; }

    protected virtual bool AllowUniqueCharacterSamples => true;

    protected override float LeftRightPadding => 10;
    /// <summary>
    /// DDCaret.Update compares DrawWidth against 3 to tell a collapsed caret from a selection, so
    /// changing this value changes that check.
    /// </summary>
    protected override float CaretWidth => 3;

    /// <summary>
    /// Read in OnFocus and OnKeyDown for the current caps lock state.
    /// </summary>
    [Resolved]
    public GameHost Host { get; private set; }


    public Color4 BackgroundColour
    {
        // Write-only: the given alpha is dropped and forced to 1 so the field is always opaque;
        // the focused colour is the same colour lightened by 0.2.
        set
        {
            BackgroundUnfocused = new Color4(value.R, value.G, value.B, 1f);
            BackgroundFocused = BackgroundUnfocused.Lighten(0.2f);
        }
    }

    protected override Color4 SelectionColour => HighlightColour;
    public NorlaRixTextBoxPassword()
    {
        Height = 40;
        TextContainer.Height = 0.5f;
        CornerRadius = 10;
        LengthLimit = 1000;
        // Fades the whole box to 30% opacity while Current is disabled and back to full when
        // re-enabled.
        Current.DisabledChanged += disabled => Alpha = disabled ? 0.3f : 1;
        // Goes through the write-only setter, so both the unfocused and the focused background are
        // set at once.
        BackgroundColour = GameColors.Foreground1;
        // Leaving the field commits it, which triggers OnCommit handlers such as the one
        // PairPasswordTextBox attaches.
        CommitOnFocusLost = true;
    }
    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable CustomTooltip { get; set; }
    public ITabbableDrawable NextTab { get; set; }


    protected override SpriteText CreatePlaceholder() => new()
    {
        Font = new FontUsage("Varela", 20),
        Colour = new Color4(70, 70, 70, 255),
        Margin = new MarginPadding { Left = 2 }
    };

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Commit flash and border share orange; OnFocus sets the border colour again on every
        // focus.
        BackgroundCommit = BorderColour = Colour4.Orange;
        // Depth -1 draws the icon in front of the text; Alpha 0 keeps it hidden until a caps check
        // fades it in.
        Add(_warning = new SpriteIcon
        {
            Icon = FontAwesome.Solid.Lock,
            Size = new Vector2(20),
            Origin = Anchor.CentreRight,
            Anchor = Anchor.CentreRight,
            Margin = new MarginPadding { Right = 10 },
            Colour = Colour4.Orange,
            Depth = -1,
            Alpha = 0
        });
    }

    /// <summary>
    /// 250 ms OutQuint fade; calling it again with the same target just restarts the fade.
    /// </summary>
    private void UpdateCapsWarning(bool visible) => _warning.FadeTo(visible ? 1 : 0, 250, Easing.OutQuint);

    protected override void OnFocus(FocusEvent e)
    {
        BorderThickness = 3;
        BorderColour = Colour4.Orange;
        FocusChanged?.Invoke(true);
        // Checks caps lock on entry, so the warning is correct even if the key was toggled while
        // the box lacked focus.
        UpdateCapsWarning(Host.CapsLockEnabled);
        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        BorderThickness = 0;
        // Hidden on focus loss whatever the caps state, so the icon only shows while typing here.
        UpdateCapsWarning(false);
        FocusChanged?.Invoke(false);
        base.OnFocusLost(e);
    }

    /// <summary>
    /// The character is ignored and every entry becomes a pill of 0.15 × Height by 0.3 × Height,
    /// read when the character is created; at the default Height 40 that is 6 × 12 px, at 50 it is
    /// 7.5 × 15.
    /// </summary>
    protected override Drawable GetDrawableCharacter(char c) => new FallingDownContainer
    {
        AutoSizeAxes = Axes.Both,
        Child = new CircularContainer
        {
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
            },
            Anchor = Anchor.Centre,
            Size = new Vector2(Height * 0.15f, Height * 0.3f),
            Masking = true,
            Margin = new MarginPadding { Left = 2, Right = 2 },
            Origin = Anchor.Centre
        }
    };

    protected override void OnUserTextAdded(string added)
    {
        OnTextChanged?.Invoke();
        base.OnUserTextAdded(added);
    }

    protected override void OnUserTextRemoved(string removed)
    {
        OnTextChanged?.Invoke();
        base.OnUserTextRemoved(removed);
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        if (e.Key == Key.CapsLock)
        {
            UpdateCapsWarning(Host.CapsLockEnabled);
        }

        // Ctrl+Backspace or Ctrl+Delete wipes the whole text and fires OnTextChanged directly; the
        // key is still passed to the base handler afterwards.
        if ((e.Key == Key.BackSpace || e.Key == Key.Delete) && e.ControlPressed)
        {
            Text = string.Empty;
            OnTextChanged?.Invoke();
        }

        return base.OnKeyDown(e);
    }

    /// <summary>
    /// Width and selection colour are copied into the caret once, when it is created.
    /// </summary>
    protected override Caret CreateCaret() => new DDCaret
    {
        CaretWidth = CaretWidth,
        SelectionColour = SelectionColour
    };

    private partial class DDCaret : Caret
    {
        /// <summary>
        /// Duration in milliseconds of each caret move and resize.
        /// </summary>
        private const float CARET_MOVE_TIME = 60f;

        [Resolved]
        private Managers.AudioManager AudioManager { get; set; }

        public float CaretWidth { get; set; }
        public Color4 SelectionColour { get; set; }
        public DDCaret()
        {
            Size = new Vector2(1, 0.9f);
            // Starts transparent; DisplayAt fades the colour in, to white or to the selection
            // colour.
            Colour = Color4.Transparent;
            Anchor = Anchor.CentreLeft;
            Origin = Anchor.CentreLeft;
            Masking = true;
            CornerRadius = 1f;

            InternalChild = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White
            };
        }

        public override void Hide() => this.FadeOut(duration: 200);

        /// <summary>
        /// With a selection, the caret becomes the highlight: width is selection plus half the
        /// caret width, e.g. 40 → 41.5. Without one it is shifted left by 1.5 so the 3-wide bar
        /// centres on the position.
        /// </summary>
        public override void DisplayAt(Vector2 position, float? selectionWidth)
        {
            if (selectionWidth != null)
            {
                this.MoveTo(new Vector2(position.X, position.Y), CARET_MOVE_TIME, Easing.Out);
                this.ResizeWidthTo(selectionWidth.Value + CaretWidth / 2f, CARET_MOVE_TIME, Easing.Out);
                this.FadeColour(SelectionColour, 200, Easing.Out);
            }
            else
            {
                this.MoveTo(new Vector2(position.X - CaretWidth / 2f, position.Y), CARET_MOVE_TIME, Easing.Out);
                this.ResizeWidthTo(CaretWidth, CARET_MOVE_TIME, Easing.Out);
                this.FadeColour(Color4.White, 200, Easing.Out);
            }
        }

        protected override void Update()
        {
            // Only a caret that has settled at exactly width 3 pulses; during a resize or over a
            // selection the box stays fully opaque. Alpha is 0.1 + (1 − advancement × 0.9), e.g.
            // advancement 0.5 gives 0.65 and 0 gives 1.1.
            if (DrawWidth == 3)
            {
                InternalChildren[0].Alpha = 0.1f + (1f - AudioManager.GetAdvancement() * 0.9f);
            }
            else
            {
                InternalChildren[0].Alpha = 1f;
            }
            base.Update();
        }
    }
}
