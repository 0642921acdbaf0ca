// A stand-in for osu!framework: an image in a markdown document, loaded from its URL through the texture store and sized to it.
using osu.Framework.Allocation;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;

namespace osu.Framework.Graphics.Containers.Markdown
{
    public partial class MarkdownImage : CompositeDrawable
    {
        private readonly string url;

        public MarkdownImage(string url)
        {
            this.url = url;
            AutoSizeAxes = Axes.Both;
        }

        [BackgroundDependencyLoader]
        private void load(TextureStore textures)
        {
            var texture = textures.Get(url);

            if (texture != null)
                InternalChild = new Sprite { Texture = texture };
        }
    }
}
