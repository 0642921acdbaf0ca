/*
 * Text flow that turns markdown links into hoverable text that calls GameBase.Open with the link's
 * URL, and images into rounded, clickable boxes. An image box is added to the flow at once with no
 * size, and its texture is then fetched asynchronously from the TextureStore. When the fetch
 * returns, the work is scheduled onto this drawable's update thread to assign the sprite and scale
 * the box. Clicking an image hands its texture to WikiWindow's modal.
 */
using NorlaRix.Game.Constants;
using Markdig.Extensions.Tables;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Containers.Markdown;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;
using osu.Framework.Threading;
using osu.Framework.Logging;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Markdown;

public partial class WikiMarkdownTextFlow : MarkdownTextFlowContainer
{
    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    [Resolved]
    private TextureStore Textures { get; set; } = null!;

    protected override void AddLinkText(string text, Markdig.Syntax.Inlines.LinkInline linkInline)
    {
        // The URL is captured in the closure and opened only when the text is clicked.
        AddDrawable(new ClickableText
        {
            Text = text,
            OriginColour = GameColors.TertiarySubtle,
            HoverColour = GameColors.Tertiary,
            OnClickEvents = () => GameBase.Open(linkInline.Url)
        });
    }

    protected override void AddImage(Markdig.Syntax.Inlines.LinkInline linkInline)
    {
        Sprite sprite;
        FlexContainer flex = new()
        {
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                sprite = new Sprite
                {
                    RelativeSizeAxes = Axes.Both
                },
            }
        };
        const int max_width = 1000;
        const int max_height = 400;

        FlexContainer container = flex;

        container.OnHoverEvent += _ =>
        {
            container.FadeTo(0.9f, 100);
        };

        container.OnHoverLostEvent += _ =>
        {
            container.FadeTo(1f, 100);
        };

        // The texture is read when the click happens, not when the handler is attached.
        container.OnClickEvent += _ => WikiWindow.Instance.ShowModal(sprite.Texture, null);

        container.TooltipText = linkInline.Label;
        container.TooltipDesc = "Click to see the image";
        AddDrawable(container);
        // ContinueWith may run off the update thread, so the body is passed to Schedule before any
        // drawable is changed.
        Textures.GetAsync(linkInline.Url, default).ContinueWith(task => Schedule(() =>
        {
            var texture = task.Result;
            // When no texture is returned, the box keeps its zero size.
            if (texture is null)
            {
                return;
            }
            sprite.Texture = texture;
            // *very* simplified aspect ratio-correcting image scale algorithm
            float w = texture.Width;
            float h = texture.Height;
            // The scale is the smaller of the width and height limits and is never above 1. For
            // 2000×500, the width gives 0.5 and the height 0.8, so the result is 1000×250; 800×800
            // scales by 0.5 to 400×400, and smaller images keep their size.
            float s = 1;
            if (w > max_width)
            {
                s = max_width / w;
            }
            if (h > max_height)
            {
                float hv = max_height / h;
                if (hv < s)
                {
                    s = hv;
                }
            }

            container.Height = h * s;
            container.Width = w * s;
        }));
    }
}
