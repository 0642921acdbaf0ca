/*
 * Shows a fixed-size panel, aligned to the right centre of its parent, whose only content is a
 * centred rounded card saying leaderboards are unavailable. The card has a half-transparent black
 * backdrop with a warning icon above the message, and it is built once at load time. The panel
 * starts fully transparent, so nothing shows until its alpha is raised.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using NorlaRix.Game.Constants;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;

public partial class LeaderboardView : Container
{
    public LeaderboardView()
    {
        Width = 1730;
        Height = 950;

        // Fully transparent at construction, so the panel draws nothing until its alpha is raised.
        Alpha = 0;
        Anchor = Anchor.CentreRight;
        Origin = Anchor.CentreRight;

        // Clips every child to the 1730×950 bounds set above.
        Masking = true;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        InternalChildren = new Drawable[]
        {
            new Container
            {
                // The icon at Y -50 and the text at Y 50 sit 100 pixels apart, on either side of
                // this 500×400 card's centre.
                Size = new Vector2(500, 400),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Masking = true,
                CornerRadius = 20,
                Children = new Drawable[]
                {
                    new Box
                    {
                        // The backdrop fills the card, and its corners are rounded only because
                        // the card has Masking enabled alongside CornerRadius.
                        RelativeSizeAxes = Axes.Both,
                        Colour = Colour4.Black,
                        Alpha = 0.5f
                    },
                    new SpriteIcon
                    {
                        Icon = FontAwesome.Solid.ExclamationTriangle,
                        Size = new Vector2(50),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Colour = GameColors.Secondary,
                        Y = -50
                    },
                    new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30))
                    {
                        Text = "Leaderboards are currently unavailable.",
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Width = 400,
                        Colour = GameColors.Secondary,
                        TextAnchor = Anchor.Centre,
                        Y = 50
                    }
                }
            }
        };
    }
}
