/*
 * Draws a password field in which every typed character appears as a filled circle instead of its
 * glyph. A lock icon on the right fades in while Caps Lock is on. The icon is built in load, and
 * its visibility is re-read from the host on focus and whenever Caps Lock is pressed. User
 * insertions and deletions raise OnTextChanged before the base box handles them. A nested caret
 * switches between a thin bar and a selection highlight, and the bar's opacity follows a value
 * from the game's AudioManager.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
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
using osu.Framework.Utils;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.TextAreas
{
    public class ddTextBoxPassword : BasicTextBox, IHasTooltip ,ITabbableDrawable
    {
        public Action OnTextChanged;

        public ITabbableDrawable NextTab { get; set; }

        public bool EntryPoint { get; set; } = false;

        public ddTextBoxPassword()
        {
            Height = 40;
            TextContainer.Height = 0.5f;
            CornerRadius = 10;
            LengthLimit = 1000;

            // Disabling Current dims the whole box to 30% opacity through VisualiseDisabled, and
            // re-enabling it restores full opacity.
            Current.DisabledChanged += VisualiseDisabled;

            BackgroundColour = GameColors.Foreground1;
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

        [Resolved]
        private GameHost host { get; set; }

        [BackgroundDependencyLoader]
        private void load(osu.Framework.Audio.AudioManager audio)
        {
            BackgroundCommit = (BorderColour = Colour4.Orange);

            // The lock icon starts fully transparent and sits 10 px in from the right edge. Depth
            // -1 draws it in front of the text, and updateCapsWarning later fades it in and out.
            Add(warning = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Lock,
                Size = new Vector2(20),
                Origin = Anchor.CentreRight,
                Anchor = Anchor.CentreRight,
                Margin = new MarginPadding
                {
                    Right = 10
                },
                Colour = Colour4.Orange,
                Depth = -1,
                Alpha = 0
            });
        }

        public Color4 BackgroundColour
        {
            set
            {
                // Alpha is forced to 1 so a translucent input colour never makes the box
                // see-through; focus then lightens that opaque colour by 20%.
                BackgroundUnfocused = new Color4(value.R, value.G, value.B, 1f);
                BackgroundFocused = BackgroundUnfocused.Lighten(0.2f);
            }
        }

        protected override Color4 SelectionColour => HighlightColour;
        public Colour4 HighlightColour { get; set; } = GameColors.Secondary;

        public string TooltipText { get; set; }
        public string TooltipDesc { get; set; }

        public Drawable CustomTooltip { get; set; }

        private SpriteIcon warning;

        /// <summary>
        /// Fades the lock icon to full or zero opacity over 250 ms. It uses warning, which only
        /// exists once load has run.
        /// </summary>
        private void updateCapsWarning(bool visible)
            => warning.FadeTo(visible ? 1 : 0, 250, Easing.OutQuint);

        protected override void OnFocus(FocusEvent e)
        {
            BorderThickness = 3f;
            BorderColour = Colour4.Orange;

            // Caps Lock is read from the host here because OnKeyDown only sees the key while this
            // box has focus, so a toggle made elsewhere would otherwise be missed.
            updateCapsWarning(host.CapsLockEnabled);
            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            BorderThickness = 0f;

            base.OnFocusLost(e);
        }

        /// <summary>
        /// The character itself is ignored, so the password never appears. The dot is half the
        /// calculated text size and is moved down by an eighth of it: a text size of 20 gives a 10
        /// px dot offset 2.5 px downward.
        /// </summary>
        protected override Drawable GetDrawableCharacter(char c)
        {
            FallingDownContainer d = new FallingDownContainer();
            d.AutoSizeAxes = Axes.Both;
            d.Child = new SpriteIcon
            {
                Y = CalculatedTextSize * 0.125f,
                Icon = FontAwesome.Solid.Circle,
                Size = Vector2.One * CalculatedTextSize * 0.5f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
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

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            // Only the Caps Lock key re-reads the host state. Every key, Caps Lock included, still
            // goes to the base handler, so typing and shortcuts keep working.
            if (e.Key == Key.CapsLock)
                updateCapsWarning(host.CapsLockEnabled);

            return base.OnKeyDown(e);
        }

        protected override Caret CreateCaret() => new DDCaret
        {
            CaretWidth = CaretWidth,
            SelectionColour = SelectionColour
        };

        /// <summary>
        /// This caret is either a narrow bar centred on the insertion point or a highlight
        /// stretched over the selection. Moves and resizes both take 60 ms.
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
                    // The highlight is half a caret width wider than the selection: a 50 px
                    // selection with a 3 px caret becomes 51.5 px.
                    this.ResizeWidthTo(selectionWidth.Value + CaretWidth / 2, caret_move_time, Easing.Out);

                    this.FadeColour(SelectionColour, 200, Easing.Out);
                }
                else
                {
                    // Shifting left by half the caret width centres the 3 px bar on the insertion
                    // point, so the bar starts 1.5 px before it.
                    this.MoveTo(new Vector2(position.X - CaretWidth / 2, position.Y), caret_move_time, Easing.Out);
                    this.ResizeWidthTo(CaretWidth, caret_move_time, Easing.Out);

                    this.FadeColour(Color4.White, 200, Easing.Out);
                }
            }

            protected override void Update()
            {
                // The pulse only applies while DrawWidth is exactly the 3 px caret width, which
                // leaves out selections and frames mid-resize. A GetAdvancement of 0.5 gives 0.1 +
                // (1 - 0.45) = 0.65 alpha.
                if(DrawWidth == 3f)
                    InternalChildren[0].Alpha = 0.1f + (1f - NorlaRix.Game.Managers.AudioManager.GetAdvancement() * 0.9f);
                else
                    InternalChildren[0].Alpha = 1f;

                base.Update();
            }
        }

        private void VisualiseDisabled(bool disabled)
        {
            this.Alpha = disabled ? 0.3f : 1;
        }
    }
}
