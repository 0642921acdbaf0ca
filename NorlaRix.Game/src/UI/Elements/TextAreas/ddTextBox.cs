/*
 * A rounded text box built on the framework's BasicTextBox. It lightens its background on focus,
 * draws a 3-wide border while focused and fades to 0.3 alpha when its Current bindable is
 * disabled. OnTextChanged fires on every user insert or delete and again on focus loss, before the
 * base class commits, and OnFocusLostEvent follows it. Each character is drawn in its own
 * FallingDownContainer wrapper. A custom caret slides between positions, widens to cover
 * selections and, when plain, pulses its opacity from AudioManager.GetAdvancement().
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Audio;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using System;
//Modified BasicTextBox

namespace NorlaRix.Game.UI.Elements.TextAreas
{
    public class ddTextBox : BasicTextBox, ITabbableDrawable
    {
        public bool EntryPoint { get; set; } = false;

        public ITabbableDrawable NextTab { get; set; }

        public event Action OnFocusLostEvent;

        public Action OnTextChanged;

        protected bool ShowCaretAtAllTimes;

        protected virtual bool AllowUniqueCharacterSamples => true;

        protected override float LeftRightPadding => 10;

        protected override float CaretWidth => 3;

        /// <summary>
        /// True only when both ShowCaretAtAllTimes and ReadOnly are set; setting it writes the same
        /// value to both.
        /// </summary>
        public bool ReadOnlyWithCaret
        {
            get => ShowCaretAtAllTimes && ReadOnly;
            set
            {
                ShowCaretAtAllTimes = value;
                ReadOnly = value;
            }
        }

        public bool ResetBorderColourOnCommit { get; set; } = true;

        /// <summary>
        /// Passing true forces the focus change onto a later scheduler run, even when the call is
        /// already on the update thread.
        /// </summary>
        public void TakeFocus()
        {
            Scheduler.Add(() => GetContainingInputManager().ChangeFocus(this), true);
        }

        protected override SpriteText CreatePlaceholder() => new SpriteText
        {
            Font = new FontUsage("Varela", 20),
            Colour = new Color4(70, 70, 70, 255),
            Margin = new MarginPadding { Left = 2 },
        };

        public ddTextBox()
        {
            Height = 40;
            // As a relative height, 0.5 gives the text row 20 of the box's 40 units.
            TextContainer.Height = 0.5f;
            CornerRadius = 10;
            LengthLimit = 1000;
            // Toggling the disabled state of the bound Current fades the whole box through
            // updateDisabledState.
            Current.DisabledChanged += updateDisabledState;
            BackgroundColour = GameColors.Foreground1;
            CommitOnFocusLost = true;
            // The commit flash and the border share the primary colour.
            BackgroundCommit = BorderColour = GameColors.Primary;
        }

        [BackgroundDependencyLoader]
        private void load(osu.Framework.Audio.AudioManager audio)
        {
        }

        protected override Color4 SelectionColour => HighlightsColour;

        protected Colour4 HighlightsColour { get; set; } = GameColors.Primary;

        /// <summary>
        /// Write-only. The focused background is derived as the unfocused colour lightened by 0.2,
        /// so both follow one value.
        /// </summary>
        public Color4 BackgroundColour
        {
            set
            {
                BackgroundUnfocused = value;
                BackgroundFocused = BackgroundUnfocused.Lighten(0.2f);
            }
        }

        protected override void OnFocus(FocusEvent e)
        {
            BorderThickness = 3;

            // With ResetBorderColourOnCommit turned off, a border colour set elsewhere survives
            // focusing.
            if (ResetBorderColourOnCommit)
                BorderColour = GameColors.Primary;

            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            BorderThickness = 0;
            // Runs before base.OnFocusLost, so subscribers see the text before the commit that
            // CommitOnFocusLost triggers.
            OnTextChanged?.Invoke();

            OnFocusLostEvent?.Invoke();
            base.OnFocusLost(e);
        }

        /// <summary>
        /// Each typed character gets its own FallingDownContainer sized to the glyph, at the text
        /// size the base class computes.
        /// </summary>
        protected override Drawable GetDrawableCharacter(char c) => new FallingDownContainer
        {
            AutoSizeAxes = Axes.Both,
            Child = new SpriteText
            {
                Text = c.ToString(),
                Font = new FontUsage("Varela", CalculatedTextSize),
            },
        };

        protected override void OnUserTextAdded(string added)
        {
            // Raised before the base handler on every insertion, without checking the new text, so
            // subscribers can be called many times per edit session.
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
            SelectionColour = SelectionColour,
        };

        /// <summary>
        /// The caret is a white rounded box inside a container whose colour starts transparent. It
        /// stays invisible until DisplayAt fades the colour in, and DisplayAt also animates
        /// position and width over caret_move_time milliseconds.
        /// </summary>
        private class DDCaret : Caret
        {
            private const float caret_move_time = 60;

            public DDCaret()
            {
                RelativeSizeAxes = Axes.Y;
                Size = new Vector2(1, 0.9f);
                Colour = Color4.Transparent;
                Anchor = Origin = Anchor.CentreLeft;
                Masking = true;
                CornerRadius = 1;
                InternalChild = new Box { RelativeSizeAxes = Axes.Both, Colour = Color4.White };
            }

            public override void Hide() => this.FadeOut(200);

            public float CaretWidth { get; set; }

            public Color4 SelectionColour { get; set; }

            public override void DisplayAt(Vector2 position, float? selectionWidth)
            {
                // With a selection, the caret becomes a highlight bar starting at the selection's
                // left edge. For example, a selection 40 wide with CaretWidth 3 gives a width of
                // 41.5.
                if (selectionWidth != null)
                {
                    this.MoveTo(new Vector2(position.X, position.Y), caret_move_time, Easing.Out);
                    this.ResizeWidthTo(selectionWidth.Value + CaretWidth / 2, caret_move_time, Easing.Out);
                    this.FadeColour(SelectionColour, 200, Easing.Out);
                }
                else
                {
                    // Shifted left by half its width so the 3-wide bar is centred on the insertion
                    // point. For example, x 100 spans 98.5 to 101.5.
                    this.MoveTo(new Vector2(position.X - CaretWidth / 2, position.Y), caret_move_time, Easing.Out);
                    this.ResizeWidthTo(CaretWidth, caret_move_time, Easing.Out);
                    this.FadeColour(Color4.White, 200, Easing.Out);
                }
            }

            protected override void Update()
            {
                // A width of exactly 3 marks the plain caret rather than a selection. Its alpha is
                // 0.1 + (1 - g*0.9), where g is AudioManager.GetAdvancement(): g of 0 gives 1.1,
                // 0.5 gives 0.65 and 1 gives 0.2. Any other width stays fully opaque.
                if (DrawWidth == 3)
                    InternalChildren[0].Alpha = 0.1f + (1 - AudioManager.GetAdvancement() * 0.9f);
                else
                    InternalChildren[0].Alpha = 1;

                base.Update();
            }
        }

        private void updateDisabledState(bool disabled) => Alpha = disabled ? 0.3f : 1f;
    }
}
