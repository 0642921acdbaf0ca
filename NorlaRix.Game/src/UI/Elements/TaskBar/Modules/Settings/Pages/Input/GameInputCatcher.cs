/*
 * Builds one settings row that shows the current bindings for an input setting and rebinds them
 * from the next key or gamepad button pressed while the row is focused. Load reads the keyboard
 * key for Primary from the resolved InputConfigManager and writes it into a text sprite. When
 * Secondary is set, it does the same with the gamepad button. Clicking the row gives it focus, and
 * the focus handlers draw and remove a border. The key and joystick handlers write the pressed
 * input back to the manager, update the shown text and then drop focus. The hover handlers only
 * fade the background colour.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Input
{
    /// <summary>
    /// A row which captures a keyboard key and, optionally, a gamepad button for an input setting.
    /// </summary>
    public class GameInputCatcher : Container
    {
        public InputSettings Primary { get; init; }

        /// <summary>
        /// Gamepad setting for this row. It has to be assigned before the row is loaded, because
        /// Load builds the second box and its text only when a value is present. Rows without one
        /// ignore joystick presses.
        /// </summary>
        public InputSettings? Secondary { get; set; }

        public Container PrimaryContainer { get; private set; }

        /// <summary>
        /// Stays null, as does SecondaryText, when Secondary had no value at load time.
        /// </summary>
        public Container SecondaryContainer { get; private set; }

        /// <summary>
        /// Lets the click handler's ChangeFocus(this) give the row focus, and focus gates both
        /// rebinding handlers.
        /// </summary>
        public override bool AcceptsFocus => true;

        public string LabelText { get; init; }

        public SpriteText Label { get; private set; }

        public SpriteText PrimaryText { get; private set; }

        public SpriteText SecondaryText { get; private set; }

        public Box Background { get; private set; }

        [Resolved]
        private InputConfigManager InputConfigManager { get; set; }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Fixed layout inside this 1000-wide row: the 200-wide label starts at X 10 and ends
            // at 210, the primary box spans 220 to 520, and the secondary box spans 540 to 840.
            Width = 1000;
            Height = 50;
            Masking = true;
            CornerRadius = 20;

            AddInternal(Background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2
            });

            AddInternal(new AutoScrollContainer(Direction.Horizontal)
            {
                Width = 200,
                Height = 30,
                X = 10,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Child = Label = new SpriteText
                {
                    Text = LabelText,
                    Font = new FontUsage("Varela", 30)
                }
            });

            AddInternal(PrimaryContainer = new Container
            {
                Height = 40,
                Width = 300,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 220,
                Masking = true,
                CornerRadius = 20,
                Children = new Drawable[]
                {
                    new Box
                    {
                        // Depth 1 draws the dark backing behind the key text, which keeps the
                        // default depth 0.
                        Colour = Colour4.Black.Opacity(0.6f),
                        Depth = 1,
                        RelativeSizeAxes = Axes.Both
                    },
                    PrimaryText = new SpriteText
                    {
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Font = new FontUsage("Varela", 30),
                        Colour = GameColors.Secondary
                    }
                }
            });

            if (Secondary.HasValue)
            {
                AddInternal(SecondaryContainer = new Container
                {
                    Height = 40,
                    Width = 300,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 540,
                    Masking = true,
                    CornerRadius = 20,
                    Children = new Drawable[]
                    {
                        new Box
                        {
                            Colour = Colour4.Black.Opacity(0.6f),
                            Depth = 1,
                            RelativeSizeAxes = Axes.Both
                        },
                        SecondaryText = new SpriteText
                        {
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                            Font = new FontUsage("Varela", 30),
                            Colour = GameColors.Secondary
                        }
                    }
                });
            }

            // Key.Unknown marks an unbound key, which the Escape branch of OnKeyDown stores. It is
            // shown as empty text rather than its enum name.
            Key key = InputConfigManager.GetKey(Primary);
            PrimaryText.Text = key == Key.Unknown ? string.Empty : key.ToString();

            if (Secondary.HasValue)
            {
                Bindable<JoystickButton> button = InputConfigManager.GetBindable<JoystickButton>(Secondary.Value);
                // A null bindable leaves the text empty instead of reading Value from it.
                SecondaryText.Text = button != null ? button.Value.ToString() : string.Empty;
            }
        }

        protected override bool OnHover(HoverEvent e)
        {
            // Returning true marks the hover as handled, so it does not pass on to drawables under
            // the row.
            base.OnHover(e);
            Background.FadeColour(GameColors.Foreground4, 100);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            Background.FadeColour(GameColors.Foreground2, 100);
            base.OnHoverLost(e);
        }

        protected override void OnFocus(FocusEvent e)
        {
            BorderColour = GameColors.Secondary;
            BorderThickness = 5;
            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            // Only the thickness is reset here. The border colour stays set but is hidden by the
            // zero thickness.
            BorderThickness = 0;
            base.OnFocusLost(e);
        }

        protected override bool OnClick(ClickEvent e)
        {
            GetContainingInputManager().ChangeFocus(this);
            return true;
        }

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            base.OnKeyDown(e);

            // Unfocused rows return false so the key can reach other handlers. The base result is
            // ignored in both cases.
            if (!HasFocus)
                return false;

            // Focus is dropped before storing, so each click rebinds exactly one key. Later
            // presses go elsewhere until the row is clicked again.
            GetContainingInputManager().ChangeFocus(null);

            // Escape unbinds rather than binding itself: it stores Key.Unknown, which Load later
            // shows as empty text.
            if (e.Key == Key.Escape)
            {
                InputConfigManager.SetValue(Primary, Key.Unknown);
                PrimaryText.Text = string.Empty;
                return true;
            }

            InputConfigManager.SetValue(Primary, e.Key);
            PrimaryText.Text = e.Key.ToString();
            return true;
        }

        protected override bool OnJoystickPress(JoystickPressEvent e)
        {
            base.OnJoystickPress(e);

            // Both checks are needed. The Secondary check also keeps SecondaryText, which exists
            // only when Secondary had a value at load, from being used.
            if (!HasFocus || !Secondary.HasValue)
                return false;

            // A button press ends focus just as a key press does. After it, a key press no longer
            // changes Primary until the row is clicked again.
            GetContainingInputManager().ChangeFocus(null);

            InputConfigManager.SetValue(Secondary.Value, e.Button);
            SecondaryText.Text = e.Button.ToString();
            return true;
        }
    }
}
