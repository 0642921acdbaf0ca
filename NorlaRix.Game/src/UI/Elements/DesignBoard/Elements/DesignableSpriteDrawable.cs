/*
 * Shows a DesignableSprite as the texture it names, loaded from the current map set's design
 * folder, and sizes the drawable to that texture. If the texture is missing it shows a black
 * 100×100 box instead.
 */
using System.IO;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Elements
{
    public partial class DesignableSpriteDrawable : DesignableDrawable<DesignableSprite>
    {
        [Resolved]
        private TextureStore Textures { get; set; }

        [Resolved]
        private MapManager MapManager { get; set; }

        private Drawable content;

        public DesignableSpriteDrawable(DesignableSprite element)
            : base(element)
        {
        }

        public override void InvalidateContent()
        {
            base.InvalidateContent();

            // The path joins the set's folder, the design folder and the element's relative sprite
            // path in that order.
            var path = Path.Combine(MapManager.CurrentSet.SetPath, DesignMenu.DESIGN_FOLDER, Element.SpritePath);

            var texture = Textures.Get(path);

            // A missing texture falls back to 100×100, which gives the black placeholder a visible
            // area.
            Size = texture?.Size ?? new Vector2(100);

            // The previous content is expired so that a re-invalidation replaces it instead of
            // layering on top. On the first call content is null and nothing happens.
            content?.Expire();

            if (texture == null)
            {
                AddInternal(content = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.Black
                });
                return;
            }

            AddInternal(content = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                Texture = texture
            });
        }
    }
}
