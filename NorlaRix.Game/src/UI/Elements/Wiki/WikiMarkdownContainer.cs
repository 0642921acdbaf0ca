/*
 * Renders wiki Markdown in the Varela font, colours headings by level, and uses a text flow whose
 * links and images respond to the pointer. Links become ClickableText that opens the URL through
 * GameBase.Open. Each image is placed at once as an empty rounded container. Its texture is
 * fetched asynchronously and applied on the update thread, and the container is then resized to
 * fit within 1000 by 400 while keeping the aspect ratio.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.DataBaseManager.Clients.Jarvis;
using NorlaRix.Game.DataBaseManager.Keys;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Containers.Markdown;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Wiki
{
    public class WikiMarkdownContainer : MarkdownContainer
    {
        public override SpriteText CreateSpriteText()
        {
            return new SpriteText
            {
                Font = new FontUsage("Varela", 20)
            };
        }

        protected override MarkdownHeading CreateHeading(HeadingBlock headingBlock)
        {
            MarkdownHeading heading = base.CreateHeading(headingBlock);
            
            // Level 1 uses Secondary, levels 2 and 3 use SecondarySubtle, and every other level
            // falls back to white.
            switch(headingBlock.Level)
            {
                case 1:
                    heading.Colour = GameColors.Secondary;
                    break;
                case 2:
                case 3:
                    heading.Colour = GameColors.SecondarySubtle;
                    break;
                default:
                    heading.Colour = Colour4.White;
                    break;
            }

            return heading;
        }

        public override MarkdownTextFlowContainer CreateTextFlow()
        {
            return new WikiMarkdownTextFlow();
        }
    }

    public class WikiMarkdownTextFlow : MarkdownTextFlowContainer
    {
        protected override void AddLinkText(string text, LinkInline linkInline)
        {
            AddDrawable(new ClickableText
            {
                Text = text,
                OriginColour = GameColors.TertiarySubtle,
                HoverColour = GameColors.Tertiary,
                OnClickEvents = () =>
                {
                    GameBase.Open(linkInline.Url);
                }
                
            });
        }

        protected override void AddImage(LinkInline linkInline)
        {
            ddFlexContainer container = new ddFlexContainer
            {
                Masking = true,
                CornerRadius = 10,
                Child = new Sprite{
                    RelativeSizeAxes = Axes.Both
                }
            };

            // The cast gets back the Sprite just assigned as Child, so the click handler and the
            // texture callback can both reach it.
            Sprite sprite = (Sprite)container.Child;

            container.OnHoverEvent += s => container.FadeTo(.9f, 100);
            container.OnHoverLostEvent += s => container.FadeTo(1f, 100);
            // The click handler reads sprite.Texture at click time, so it passes whatever texture
            // has been applied by then.
            container.OnClickEvent += s => WikiWindow.Instance.ShowModal(sprite.Texture, null);
            container.TooltipText = linkInline.Label;
            container.TooltipDesc = "Click to see the image";

            AddDrawable(container);

            // ContinueWith runs off the update thread, so Schedule moves the work back onto this
            // drawable's thread before the sprite or container is touched.
            GameBase.Instance.Textures.GetAsync(linkInline.Url).ContinueWith(task => Schedule(() =>
            {
                // Faults and cancellations are checked before Result is read, because reading
                // Result on a faulted task rethrows. In those cases the container stays empty.
                if (task.Exception != null || task.IsCanceled)
                    return;
                Texture texture = task.Result;
                if (texture == null)
                    return;
                
                sprite.Texture = texture;

                float maxWidth = 1000;
                float maxHeight = 400;

                float imageWidth = texture.Width;
                float imageHeight = texture.Height;

                // The scale never goes above 1, and the tighter of the two limits wins. A 2000x600
                // image gets 0.5 from width and 0.67 from height, so it is shown at 1000x300. An
                // 800x800 image is limited by height to 400x400.
                float scale = 1f;
                if (imageWidth > maxWidth)
                {
                    scale = maxWidth / imageWidth;
                }
                if (imageHeight > maxHeight)
                {
                    float adjustWidthScale = maxHeight / imageHeight;
                    if (adjustWidthScale < scale)
                    {
                        scale = adjustWidthScale;
                    }
                }

                container.Height = imageHeight * scale;
                container.Width = imageWidth * scale;
            }));
        }
    }
}
