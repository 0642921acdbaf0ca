/*
 * A menu button drawn as a right-pointing triangle with an icon and a title. It is configured
 * through Title, Sprite, BackgroundColour and its size before load runs. The triangle rests at
 * half opacity, becomes fully opaque while hovered and flashes white on click. The click handler
 * is scheduled rather than invoked during input handling. When Active is false, clicks and hover
 * changes are ignored.
 */
using System;
using NorlaRix.Game.Constants;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osuTK;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Colour;

namespace NorlaRix.Game.UI.Elements.MainMenu;

public partial class TriangularButton : Container
{
    public string Title { get; set; }
    public string Sprite { get; set; }

    public event Action OnClickEvent;

    public bool Active { get; private set; } = true;

    protected Triangle Background = null!;
    public ColourInfo BackgroundColour;

    [BackgroundDependencyLoader]
    private void load(TextureStore textures)
    {
        // Width and height are swapped to undo the 90-degree rotation, so the triangle fills the
        // button and points right.
        AddInternal(Background = new Triangle
        {
            Alpha = 0.5f,
            Width = Height,
            Height = Width,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Rotation = 90,
            Colour = BackgroundColour
        });

        // The icon is a quarter of the shorter side and is shifted left by an eighth of the width,
        // toward the wide part of the triangle. At 200 by 200 that is a 50-unit icon at X -25.
        AddInternal(new Sprite
        {
            Texture = textures.Get(Sprite),
            Size = new Vector2(Math.Min(Width, Height) / 4),
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            X = -Width / 8
        });
        // Font size and offset scale with the height. At Height 200 the font is about 16.7 and the
        // title sits 30 below the centre.
        AddInternal(new SpriteText
        {
            Text = Title,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Font = new FontUsage(
                "Varela",
                size: Height / 12
            ),
            Y = Height / 8 + 5,
            X = -Width / 8
        });
    }

    protected override bool OnClick(ClickEvent e)
    {
        if (!Active) return false;
        // Schedule defers the handler to this drawable's next update, outside input handling.
        if (OnClickEvent != null)
            Schedule(OnClickEvent);

        // Resets the colour so the flash fades back to BackgroundColour.
        Background.Colour = BackgroundColour;
        Background.FlashColour(ColourInfo.SingleColour(Colour4.White), 500, Easing.Out);
        return true;
    }

    protected override bool OnHover(HoverEvent e)
    {
        if (!Active) return false;
        Background.FadeIn(100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        if (!Active) return;
        // Returns to the same half opacity the triangle starts with.
        Background.FadeTo(.5f, 100);
    }
}
