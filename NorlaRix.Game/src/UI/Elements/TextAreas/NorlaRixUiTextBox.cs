/*
 * General-purpose text box that shows each typed character as its own Varela glyph sized to half
 * the box height, with a fixed orange selection colour. User inserts and removals raise
 * OnTextChanged, and focus changes raise OnFocusEvent and OnFocusLostEvent before base handling.
 * Background and commit colours come from GameColors in Load. The nested caret behaves the same
 * way as the password box's caret: it slides, resizes over selections and pulses from the resolved
 * AudioManager.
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
using osuTK;
using osuTK.Graphics;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements.TextAreas;

public partial class NorlaRixUiTextBox : BasicTextBox, IHasTooltip, ITabbableDrawable
{
    public bool EntryPoint { get; set; }
    /// <summary>
    /// A real event here, so handlers can only be added or removed from outside the class.
    /// </summary>
    public event Action OnTextChanged;
    public event Action OnFocusLostEvent;
    public event Action OnFocusEvent;

    protected virtual bool AllowUniqueCharacterSamples => true;
    protected override float LeftRightPadding => 10;
    protected override float CaretWidth => 3;
    protected override Color4 SelectionColour => Colour4.Orange;
    public NorlaRixUiTextBox()
    {
        Height = 40;
        TextContainer.Height = 0.5f;
        CornerRadius = 10;
        LengthLimit = 1000;
        // Fades the box to 30% opacity while Current is disabled.
        Current.DisabledChanged += disabled => Alpha = disabled ? 0.3f : 1;
        // Losing focus commits the current text.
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
        BackgroundUnfocused = GameColors.Background;
        BackgroundFocused = GameColors.Foreground2;
        // Commit flash and border share the primary colour.
        BackgroundCommit = BorderColour = GameColors.Primary;
    }

    protected override void OnFocus(FocusEvent e)
    {
        // Thickness is set to 0 on both focus gain and loss, so no border is drawn in either
        // state.
        BorderThickness = 0;
        OnFocusEvent?.Invoke();
        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        BorderThickness = 0;
        OnFocusLostEvent?.Invoke();
        base.OnFocusLost(e);
    }

    /// <summary>
    /// Font size is half of DrawHeight at the moment the character is created, e.g. a drawn height
    /// of 40 gives size 20.
    /// </summary>
    protected override Drawable GetDrawableCharacter(char c) => new FallingDownContainer
    {
        AutoSizeAxes = Axes.Both,
        Child = new SpriteText { Text = c.ToString(), Font = new FontUsage("Varela", DrawHeight * 0.5f) }
    };

    protected override void OnUserTextAdded(string added)
    {
        // Fires before base handling, so listeners see the text as it is at that moment.
        OnTextChanged?.Invoke();
        base.OnUserTextAdded(added);
    }

    protected override void OnUserTextRemoved(string removed)
    {
        OnTextChanged?.Invoke();
        base.OnUserTextRemoved(removed);
    }

    protected override Caret CreateCaret() => new DDCaret
    {
        CaretWidth = CaretWidth,
        SelectionColour = SelectionColour
    };

    private partial class DDCaret : Caret
    {
        private const float CARET_MOVE_TIME = 60f;

        [Resolved]
        private Managers.AudioManager AudioManager { get; set; }

        public float CaretWidth { get; set; }
        public Color4 SelectionColour { get; set; }
        public DDCaret()
        {
            // Only Y is relative, so the 0.9 height is 90% of the parent while the width stays
            // absolute for DisplayAt to animate.
            RelativeSizeAxes = Axes.Y;
            Size = new Vector2(1, 0.9f);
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
        /// With a selection the caret stretches to cover it plus half the caret width and is tinted
        /// orange. Otherwise it becomes a 3-wide white bar centred on the position.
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
            // A settled width of 3 marks a collapsed caret and gets the audio-driven pulse; any
            // other width, including mid-resize, stays fully opaque.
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
