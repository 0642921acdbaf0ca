/*
 * Provides a styled single-line text box that reports edits through a callback, restyles its
 * border on focus, and draws each character and the caret with its own drawables. User insertions,
 * user removals and loss of focus all fire OnTextChanged. Focus loss also raises OnFocusLostEvent
 * before the base handling runs. The nested caret moves and resizes with short eased transforms.
 * Over a selection it widens into the highlight; otherwise it is a thin bar whose opacity is
 * recomputed each frame from the audio manager.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TextAreas;

public partial class NorlaRixTextBox : BasicTextBox, ITabbableDrawable, IHasTooltip
{
    public Action? OnTextChanged { get; set; }
    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable? CustomTooltip { get; set; }
    protected override float LeftRightPadding => 10;
    protected override float CaretWidth => 3f;
    protected bool ShowCaretAtAllTimes { get; set; }

    /// <summary>
    /// The getter is true only when both the caret flag and ReadOnly are set; the setter writes the
    /// same value to both.
    /// </summary>
    public new bool ReadOnlyWithCaret
    {
        get => ShowCaretAtAllTimes && ReadOnly;
        set
        {
            ShowCaretAtAllTimes = value;
            ReadOnly = value;
        }
    }

    public bool ResetBorderColourOnCommit { get; init; } = true;

    protected override Color4 SelectionColour => HighlightsColour;
    protected Colour4 HighlightsColour { get; set; } = GameColors.Primary;

    /// <summary>
    /// Write-only: the focused background is derived as the given colour lightened by 0.2, so both
    /// states change together.
    /// </summary>
    public new Color4 BackgroundColour
    {
        set
        {
            BackgroundUnfocused = value;
            BackgroundFocused = BackgroundUnfocused.Lighten(0.2f);
        }
    }

    public NorlaRixTextBox()
    {
        Height = 40;

        TextContainer.Height = 0.5f;
        CornerRadius = 10;
        LengthLimit = 1000;

        // Fades the whole box to 30% opacity while Current is disabled and back to full opacity
        // when it is re-enabled.
        Current.DisabledChanged += OnIsDisabledChanged;

        BackgroundColour = GameColors.Foreground1;

        BackgroundCommit = BorderColour = GameColors.Primary;

        CommitOnFocusLost = true;
    }

    public ITabbableDrawable? NextTab { get; set; }

    /// <summary>
    /// Deferred through the scheduler so it runs once the box sits under an input manager, and it
    /// only claims focus when nothing holds it, so it does not take focus from another field.
    /// </summary>
    public void TakeFocus()
    {
        Scheduler.Add(() =>
            {
                var inputManager = GetContainingInputManager()!;

                if (inputManager.FocusedDrawable == null)
                    inputManager.ChangeFocus(this);
            }
        );
    }

    public event Action? OnFocusLostEvent;

    protected override SpriteText CreatePlaceholder() =>
        new SpriteText
        {
            Font = new FontUsage("Varela", 20),
            Colour = new Color4(70, 70, 70, 255),
            Margin = new MarginPadding { Left = 2 },
        };

    protected override void OnFocus(FocusEvent e)
    {
        BorderThickness = 3;

        // The border colour is restored on each focus, so when this is true a colour set while
        // unfocused is dropped as soon as the box is focused.
        if (ResetBorderColourOnCommit)
            BorderColour = GameColors.Primary;

        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        BorderThickness = 0;
        // Both callbacks fire before the base handling runs, so listeners see the text as it stood
        // at focus loss.
        OnTextChanged?.Invoke();
        OnFocusLostEvent?.Invoke();
        base.OnFocusLost(e);
    }

    /// <summary>
    /// The glyph size follows the box height: the default height of 40 gives a size of 20, matching
    /// the placeholder font.
    /// </summary>
    protected override Drawable GetDrawableCharacter(char c) =>
        new FallingDownContainer
        {
            AutoSizeAxes = Axes.Both,
            Child = new SpriteText
            {
                Text = c.ToString(),
                Font = new FontUsage("Varela", Height * 0.5f),
            },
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

    /// <summary>
    /// The caret receives copies of the width and selection colour at creation time.
    /// </summary>
    protected override Caret CreateCaret() =>
        new DDCaret { CaretWidth = CaretWidth, SelectionColour = SelectionColour };

    private partial class DDCaret : Caret
    {
        /// <summary>
        /// Duration in milliseconds of each move and resize in DisplayAt.
        /// </summary>
        private const float CARET_MOVE_TIME = 60;

        [Resolved]
        private AudioManager AudioManager { get; set; } = null!;

        public float CaretWidth { get; set; }
        public Color4 SelectionColour { get; set; }

        public DDCaret()
        {
            Size = new Vector2(1, 0.9f);
            // Starts transparent and DisplayAt fades the colour in, so the caret stays invisible
            // until it is first positioned.
            Colour = Color4.Transparent;
            Anchor = Anchor.CentreLeft;
            Origin = Anchor.CentreLeft;
            Masking = true;
            CornerRadius = 1;

            InternalChild = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White,
            };
        }

        public override void Hide() => this.FadeOut(200);

        public override void DisplayAt(Vector2 position, float? selectionWidth)
        {
            // With a selection the caret becomes the highlight: a 40-pixel selection with width 3
            // makes it 41.5 wide in the selection colour.
            if (selectionWidth != null)
            {
                // the selection is not confined to pixel boundaries so the size is floating-point too.
                this.MoveTo(new Vector2(position.X, position.Y), CARET_MOVE_TIME, Easing.Out);
                this.ResizeWidthTo(selectionWidth.Value + CaretWidth / 2, CARET_MOVE_TIME, Easing.Out);
                this.FadeColour(SelectionColour, 200, Easing.Out);
            }
            else
            {
                // Shifting left by half the width (1.5 for width 3) centres the bar on the
                // insertion point.
                this.MoveTo(new Vector2(position.X - CaretWidth / 2, position.Y), CARET_MOVE_TIME, Easing.Out);
                this.ResizeWidthTo(CaretWidth, CARET_MOVE_TIME, Easing.Out);
                this.FadeColour(Color4.White, 200, Easing.Out);
            }
        }

        protected override void Update()
        {
            // A width of exactly 3 matches the plain caret; its alpha is 1.1 minus 0.9 times the
            // advancement, so 0 gives 1.1 and 1 gives 0.2, while selections and mid-resize widths
            // stay fully opaque.
            if (DrawWidth == 3)
                InternalChildren[0].Alpha = 0.1f + (1f - AudioManager.GetAdvancement() * 0.9f);
            else
                InternalChildren[0].Alpha = 1f;

            base.Update();
        }
    }

    private void OnIsDisabledChanged(bool disabled) => Alpha = disabled ? 0.3f : 1f;
}
