/*
 * Pairs a title label on the left quarter with a text box that fills the right three quarters. It
 * forwards the box's text changes and commits through its own events. The title is copied into the
 * label when it loads.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.TextAreas;

public partial class PairTextBox : Container, IHasTooltip
{
    /// <summary>
    /// Depth -1 draws the text box in front of the full-size background Box, which stays visible
    /// only on the left quarter behind the label.
    /// </summary>
    public NorlaRixTextBox TextBox { get; set; } = new()
    {
        RelativeSizeAxes = Axes.X,
        Width = 0.75f,
        Anchor = Anchor.CentreRight,
        Origin = Anchor.CentreRight,
        Depth = -1,
        CornerRadius = 10,
        Height = 50,
        BackgroundColour = GameColors.Background
    };

    public LocalisableString Title { get; set; }
    public LocalisableString Placeholder { get; set; }

    public string Text
    {
        get => TextBox.Text;
        // Writes straight into TextBox, so the starting text can be set in an object initializer
        // before load.
        init => TextBox.Text = value;
    }
    
    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; }
    public Drawable? CustomTooltip { get; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Height = 50;
        Masking = true;
        CornerRadius = 10;

        TextBox.OnTextChanged += () =>
        {
            Title = TextBox.Text;
        };
        
        TextBox.OnTextChanged += OnTextChanged;

        // The lambda reads OnCommit at commit time and drops the commit arguments.
        TextBox.OnCommit += (_, _) =>
        {
            OnCommit?.Invoke();
        };
        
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

    public event Action OnTextChanged;
    public event Action OnCommit;
}
