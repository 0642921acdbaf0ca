// A stand-in for osu!framework: a text box with a background that changes colour with focus and flashes on commit.
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace osu.Framework.Graphics.UserInterface
{
    public partial class BasicTextBox : TextBox
    {
        private const double focus_fade_duration = 200;
        private const double commit_flash_duration = 400;

        private readonly Box background;

        private Color4 backgroundUnfocused = new Color4(0.2f, 0.2f, 0.2f, 1);

        public Color4 BackgroundUnfocused
        {
            get => backgroundUnfocused;
            set
            {
                backgroundUnfocused = value;
                if (!HasFocus)
                    background.Colour = value;
            }
        }

        private Color4 backgroundFocused = new Color4(0.3f, 0.3f, 0.3f, 1);

        public Color4 BackgroundFocused
        {
            get => backgroundFocused;
            set
            {
                backgroundFocused = value;
                if (HasFocus)
                    background.Colour = value;
            }
        }

        /// <summary>The colour the background flashes on a commit.</summary>
        public ColourInfo BackgroundCommit { get; set; } = new Color4(0.5f, 0.5f, 0.5f, 1);

        public BasicTextBox()
        {
            Add(background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
                Colour = backgroundUnfocused,
            });

            OnCommit += (_, _) => background.FlashColour(BackgroundCommit, commit_flash_duration);
        }

        protected override void OnFocus(FocusEvent e)
        {
            background.FadeColour(backgroundFocused, focus_fade_duration, Easing.OutQuint);
            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            background.FadeColour(backgroundUnfocused, focus_fade_duration, Easing.OutQuint);
            base.OnFocusLost(e);
        }

        protected override Caret CreateCaret() => new BasicCaret();

        private partial class BasicCaret : Caret
        {
            public BasicCaret()
            {
                RelativeSizeAxes = Axes.Y;
                Size = new Vector2(1, 0.9f);
                Anchor = Anchor.CentreLeft;
                Origin = Anchor.CentreLeft;
                InternalChild = new Box { RelativeSizeAxes = Axes.Both };
            }

            /// <summary>
            /// The stub moves the caret and sets its width at once, with no colour for a selection.
            /// osu!framework's caret slides and resizes over a short time and fades to the
            /// selection colour.
            /// </summary>
            public override void DisplayAt(Vector2 position, float? selectionWidth)
            {
                Position = position;
                Width = selectionWidth ?? 2;
            }
        }
    }
}
