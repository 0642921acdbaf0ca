/*
 * Provides a general text box that draws each typed character as a Varela glyph at the calculated
 * text size. It exposes events for focus gained, focus lost and user edits. Each handler raises
 * its event before calling the base implementation, and both focus handlers keep the border
 * thickness at zero. Colours come from GameColors in load. A nested caret switches between a thin
 * pulsing bar and an orange selection highlight.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Utils;
using osuTK;
using osuTK.Graphics;


namespace NorlaRix.Game.UI.Elements.TextAreas
{
    public class ddUiTextBox : BasicTextBox, IHasTooltip, ITabbableDrawable
    {        
        /// <summary>
        /// Raised only for user-typed insertions and deletions, through OnUserTextAdded and
        /// OnUserTextRemoved.
        /// </summary>
        public event Action OnTextChanged;
        public event Action OnFocusLostEvent;
        public event Action OnFocusEvent;

        public ITabbableDrawable NextTab { get; set; }

        public bool EntryPoint { get; set; } = false;

        public ddUiTextBox()
        {
            Height = 40;
            TextContainer.Height = 0.5f;
            CornerRadius = 10;
            LengthLimit = 1000;

            Current.DisabledChanged += VisualiseDisabled;

            CommitOnFocusLost = true;
        }


        protected virtual  bool AllowUniqueCharacterSamples => true;

        protected override float LeftRightPadding => 10;

        protected override float CaretWidth => 3f;

        protected override SpriteText CreatePlaceholder() => new SpriteText
        {
            Font = new FontUsage("Varela", 20f),
            Colour = new Color4(70, 70, 70, 255),
            Margin = new MarginPadding { Left = 2 }
        };

        [BackgroundDependencyLoader]
        private void load(osu.Framework.Audio.AudioManager audio)
        {
            BackgroundUnfocused = GameColors.Background;
            BackgroundFocused = GameColors.Foreground2;
            // The chained assignment gives BackgroundCommit and BorderColour the same
            // GameColors.Primary. The border stays invisible while its thickness is zero.
            BackgroundCommit = (BorderColour = GameColors.Primary);
        }

        protected override Color4 SelectionColour => Colour4.Orange;

        public string TooltipText { get; set; }
        public string TooltipDesc { get; set; }

        public Drawable CustomTooltip { get; set; }

        protected override void OnFocus(FocusEvent e)
        {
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

        protected override Drawable GetDrawableCharacter(char c)
        {
            // The real character is shown as a Varela SpriteText at CalculatedTextSize, inside a
            // container that auto-sizes to the glyph.
            FallingDownContainer d = new FallingDownContainer();
            d.AutoSizeAxes = Axes.Both;
            d.Child = new SpriteText
            {
                Text =c.ToString(),
                Font = new FontUsage("Varela", CalculatedTextSize)
            };

            return d;
        }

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
        
        protected override Caret CreateCaret() => new DDCaret
        {
            CaretWidth = CaretWidth,
            SelectionColour = SelectionColour
        };

        /// <summary>
        /// This caret shows either as a narrow bar centred on the insertion point or stretched over
        /// a selection, where it fades to the orange SelectionColour. Moves and resizes take 60 ms.
        /// </summary>
        private class DDCaret : Caret
        {
            private const float caret_move_time = 60;

            public DDCaret()
            {
                RelativeSizeAxes = Axes.Y;
                Size = new Vector2(1, 0.9f);

                Colour = Color4.Transparent;
                Anchor = Anchor.CentreLeft;
                Origin = Anchor.CentreLeft;

                Masking = true;
                CornerRadius = 1;

                InternalChild = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.White
                };
            }

            public override void Hide()
                => this.FadeOut(200, Easing.None);

            public float CaretWidth { get; set; }

            public Color4 SelectionColour { get; set; }

            public override void DisplayAt(Vector2 position, float? selectionWidth)
            {
                if (selectionWidth != null)
                {
                    this.MoveTo(new Vector2(position.X, position.Y), caret_move_time, Easing.Out);
                    // With a 3 px caret, a 40 px selection becomes a 41.5 px highlight.
                    this.ResizeWidthTo(selectionWidth.Value + CaretWidth / 2, caret_move_time, Easing.Out);

                    this.FadeColour(SelectionColour, 200, Easing.Out);
                }
                else
                {
                    // Moving left by 1.5 px centres the 3 px bar on the insertion point.
                    this.MoveTo(new Vector2(position.X - CaretWidth / 2, position.Y), caret_move_time, Easing.Out);
                    this.ResizeWidthTo(CaretWidth, caret_move_time, Easing.Out);

                    this.FadeColour(Color4.White, 200, Easing.Out);
                }
            }

            protected override void Update()
            {
                // Because the comparison with 3 is exact, the pulse runs only once the caret has
                // settled at its bar width, and selections and mid-resize frames stay fully
                // opaque. An advancement of 0 gives alpha 1.1, and an advancement of 1 gives 0.2.
                if(DrawWidth == 3f)
                    InternalChildren[0].Alpha = 0.1f + (1f - NorlaRix.Game.Managers.AudioManager.GetAdvancement() * 0.9f);
                else
                    InternalChildren[0].Alpha = 1f;

                base.Update();
            }
        }

        /// <summary>
        /// While Current is disabled, the whole box, text included, is dimmed to 30%.
        /// </summary>
        private void VisualiseDisabled(bool disabled)
        {
            this.Alpha = disabled ? 0.3f : 1;
        }
    }
}
