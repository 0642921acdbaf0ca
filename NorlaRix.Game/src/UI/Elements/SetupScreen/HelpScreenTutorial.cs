/*
 * Builds a centred help panel with a title above the middle, an image hanging down from the middle
 * and wrapped description text extending right of it. The image texture is fetched on a background
 * task and applied back on the drawable's own thread, so the panel's layout is finished before the
 * image arrives.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using NorlaRix.Game.Localisation.Strings.Screens;
using osu.Framework.Threading;
using System;
using System.Threading.Tasks;

namespace NorlaRix.Game.UI.Elements.SetupScreen
{
    public partial class HelpScreenTutorial : Container
    {
        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            Anchor = Anchor.Centre;
            Origin = Anchor.Centre;
            Width = 1920;
            // Works out to 940 units tall.
            Height = 1080-140;;

            Sprite sprite = new Sprite
            {
                Width = 585,
                Height = 540,
                Anchor = Anchor.Centre,
                Origin = Anchor.TopCentre,
            };
            AddInternal(sprite);
            // The fetch runs on the thread pool, so Load returns without waiting for the file.
            _ = Task.Run(async () =>
                {
                    var tex = await textures.GetAsync("Setup/helpMenu.png");

                    // Schedule moves the texture assignment and fade back onto the drawable's
                    // update thread, where its properties should be changed.
                    Schedule(() =>
                    {
                        sprite.FadeIn(300);
                        sprite.Texture = tex;
                    });
                });

            AddInternal(new SpriteText
            {
                Text = SetupStrings.HelpMenuTitle,
                Font = new FontUsage("Varela", 100),
                Anchor = Anchor.Centre,
                Origin = Anchor.BottomCentre,
                Y = -300
            });

            AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
            {
                Width = 960,
                Height = 540,
                Anchor = Anchor.Centre,
                Origin = Anchor.CentreLeft,
                Text = SetupStrings.HelpMenuDesc,
                Padding = new MarginPadding(30),
            });
        }
    }
}
