/*
 * Shows an image from the current map set on the design board, filling its designable container.
 */
using System.IO;
using NorlaRix.Game.UI.Elements.Compose;
using NorlaRix.Common.Structures;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Designables;

public class DesignableSprite : DesignableContainer
{
    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    public string Path { get; set; }
    public Sprite Sprite { get; set; }

    public DesignableSprite(int id, string path) : base(id)
    {
        Path = path;
    }

    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        // The Resolved members are injected before this loader runs. The texture key joins the set
        // folder, "sb" and Path: SetPath maps/a with Path bg.png gives maps/a/sb/bg.png where
        // slash is the separator. RelativeSizeAxes with Size One stretches the image with the
        // container.
        AddInternal(Sprite = new Sprite
        {
            Texture = textures.Get(System.IO.Path.Combine(MapManager.CurrentSet.SetPath, "sb", Path)),
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One
        });
    }
}
