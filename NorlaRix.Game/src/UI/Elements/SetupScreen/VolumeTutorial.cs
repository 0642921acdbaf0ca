/*
 * Builds a centred 1920×940 setup page with a title, text in the left half and an image in the
 * right half. The image texture is fetched on a background task, and Schedule then sets it on the
 * sprite on the update thread.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Localisation.Strings.Screens;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;
using System;
using System.Threading.Tasks;
using Container = osu.Framework.Graphics.Containers.Container;

namespace NorlaRix.Game.UI.Elements.SetupScreen;

public partial class VolumeTutorial : Container
{
    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Width = 1920f;
        Height = 940f;
        // The CentreLeft origin puts the sprite in the right half, and it has no texture until the
        // fetch finishes.
        var sprite = new Sprite()
        {
            Width = 960,
            Height = 540,
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreLeft,
        };
        AddInternal(sprite);
        // The texture fetch runs off the load path, and Schedule hands the sprite changes back to
        // the drawable's update thread.
        Task.Run(async () =>
        {
            var tex = await textures.GetAsync("Setup/volume.png");
            Schedule(() =>
            {
                sprite.FadeIn(300f);
                sprite.Texture = tex;
            });
        });

        AddInternal(new SpriteText()
        {
            Text = SetupStrings.VolumeTitle,
            Font = new FontUsage("Varela", 100),
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre,
            Y = -300,
        });
        // This mirrors the sprite: the CentreRight origin fills the left half, and the text is
        // aligned toward the image.
        AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
        {
            Width = 960,
            Height = 540,
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreRight,
            Text = SetupStrings.Volume,
            Padding = new MarginPadding(30f),
            TextAnchor = Anchor.CentreRight,
        });
    }
}
