/*
 * Labelled password row: a full-width coloured box with a title on its left, and a
 * NorlaRixTextBoxPassword anchored right over 75% of the width. Load copies the placeholder, wires
 * the inner box's change and commit callbacks to this container's events, and builds the children.
 * Text reads and writes the inner box directly.
 */
using System;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Localisation;
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements.TextAreas;

public partial class PairPasswordTextBox : Container
{
    public LocalisableString Title { get; set; }
    public LocalisableString Placeholder { get; set; }

    /// <summary>
    /// Passes straight through to the inner box, so setting it does not go through the user-edit
    /// callbacks.
    /// </summary>
    public string Text
    {
        get => TextBox.Text;
        set => TextBox.Text = value;
    }

    /// <summary>
    /// Built at construction, so its Height 50 and BackgroundColour replace the defaults set by the
    /// password box's own constructor.
    /// </summary>
    public NorlaRixTextBoxPassword TextBox { get; set; } = new()
    {
        RelativeSizeAxes = Axes.X,
        Width = 0.75f,
        Anchor = Anchor.CentreRight,
        Origin = Anchor.CentreRight,
        Depth = -1,
        CornerRadius = 10,
        Height = 50,
        BackgroundColour = GameColors.Background,
        HighlightColour = GameColors.Primary
    };

    public event Action OnTextChanged;
    public event Action OnCommit;

    [BackgroundDependencyLoader]
    private void Load()
    {
        Height = 50;
        Masking = true;
        CornerRadius = 10;

        // Read only once in Load, so Placeholder must be set before the container loads.
        TextBox.PlaceholderText = Placeholder;
        // Each user edit overwrites Title with the raw text; the label below took Title's value
        // once when it was built.
        TextBox.OnTextChanged += () => Title = TextBox.Text;
        // Attaches the delegate OnTextChanged holds at Load time; handlers added to this
        // container's event after Load are not forwarded.
        TextBox.OnTextChanged += OnTextChanged;
        // Drops the sender and new-text flag so listeners get a parameterless commit.
        TextBox.OnCommit += (_, _) => OnCommit?.Invoke();

        // The text box is listed first, but its Depth -1 draws it above the box; the label at X 10
        // sits in the left 25% the box leaves uncovered.
        Children = new Drawable[]
        {
            TextBox,
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground3
            },
            new SpriteText
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Font = new FontUsage("Varela", 30),
                Text = Title,
                Colour = GameColors.PrimarySubtle,
                X = 10
            }
        };
    }
}
