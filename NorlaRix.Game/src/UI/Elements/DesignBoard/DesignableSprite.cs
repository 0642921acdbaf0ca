/*
 * Draws an image-backed design element that fills its own container. The texture is loaded at load
 * time from the "sb" folder inside the current song set's directory.
 */
using System.IO;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Core.Song;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

internal class DesignableSprite : DesignableContainer
{
    public string Path;
    public Sprite Sprite;

    public DesignableSprite(int id, string path) : base(id)
    {
        // A path relative to the set's "sb" folder, such as "bg.png"; it is also shown in the
        // hierarchy row title.
        Path = path;
    }

    [BackgroundDependencyLoader]
    private void load(TextureStore textures)
    {
        // Needs GameBase.Instance.Context.CurrentSet to be non-null at load time. RelativeSizeAxes
        // with Vector2.One makes the sprite fill the whole element, so resizing the element scales
        // the image.
        AddInternal(Sprite = new Sprite
        {
            Texture = textures.Get(System.IO.Path.Combine(GameBase.Instance.Context!.CurrentSet!.SetPath, "sb", Path)),
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One
        });
    }
}
