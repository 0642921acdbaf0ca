// A stand-in for osu!framework: a drawable showing a texture (nothing is drawn; it sizes itself from its texture).
using osu.Framework.Graphics.Textures;

namespace osu.Framework.Graphics.Sprites
{
    public partial class Sprite : Drawable
    {
        private Texture texture;

        /// <summary>
        /// The texture shown. Setting one gives an unsized sprite the texture's size, and keeps the texture's aspect ratio for FillMode.
        /// </summary>
        public Texture Texture
        {
            get => texture;
            set
            {
                if (texture == value)
                    return;

                texture = value;

                if (texture != null)
                {
                    if (RelativeSizeAxes == Axes.None && SizeAsSet.X == 0 && SizeAsSet.Y == 0)
                        Size = texture.Size;

                    if (texture.Height > 0)
                        FillAspectRatio = texture.Width / texture.Height;
                }

                Invalidate();
            }
        }

        protected override DrawNode CreateDrawNode() => new SpriteDrawNode(this);
    }
}
