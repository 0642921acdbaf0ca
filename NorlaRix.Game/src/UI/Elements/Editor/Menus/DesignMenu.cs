/*
 * Shows a centred 700-unit square panel with rounded corners and a soft shadow, with one line of
 * text drawn over it. Scroll and refresh requests reach this menu but are ignored.
 */
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.Editor.Menus;

public class DesignMenu : EditorMenu
{
    [BackgroundDependencyLoader]
    private void Load()
    {
        // Added before the text so the text draws on top of the panel. Masking is what lets
        // CornerRadius clip the corners.
        AddInternal(new BlockingBox
        {
            Colour = GameColors.Background,
            Size = new osuTK.Vector2(700),
            Masking = true,
            CornerRadius = 20,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Radius = 5,
                Colour = osu.Framework.Graphics.Colour4.Black.Opacity(0.5f),
            },
        });

        AddInternal(new SpriteText
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Text = "Will be implemented soon! (DD-26)",
            Font = new FontUsage("Varela", 30),
        });
    }

    public override void OnScrollBehaviour(float scroll)
    {
    }

    public override void RefreshMapFromSource()
    {
    }
}
