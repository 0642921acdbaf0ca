// A stand-in for osu!framework: the text of a markdown block (its inlines: text, emphasis, code, line breaks, links and images).
using System;
using System.Text;
using Markdig.Syntax.Inlines;
using osu.Framework.Graphics.Sprites;

namespace osu.Framework.Graphics.Containers.Markdown
{
    public partial class MarkdownTextFlowContainer : TextFlowContainer
    {
        /// <summary>The markdown container whose CreateSpriteText makes the text parts.</summary>
        internal MarkdownContainer Owner { get; set; }

        /// <summary>Applied to every text part this flow creates (a heading's larger font).</summary>
        internal Action<SpriteText> TextCreated { get; set; }

        protected override SpriteText CreateSpriteText()
        {
            var text = Owner?.CreateSpriteText() ?? base.CreateSpriteText();
            TextCreated?.Invoke(text);
            return text;
        }

        /// <summary>Adds the inlines of a block.</summary>
        public void AddInlineText(ContainerInline container) => addInlines(container, null);

        /// <summary>Adds a link's text (plain text here; override to make it a link).</summary>
        protected virtual void AddLinkText(string text, LinkInline linkInline) => AddText(text);

        /// <summary>Adds an image, loaded from its URL through the texture store.</summary>
        protected virtual void AddImage(LinkInline linkInline) => AddDrawable(new MarkdownImage(linkInline.Url));

        /// <summary>Adds any drawable inline with the text.</summary>
        protected void AddDrawable(Drawable drawable) => AddPart(drawable);

        private void addInlines(ContainerInline container, Action<SpriteText> style)
        {
            foreach (var inline in container)
            {
                switch (inline)
                {
                    case LiteralInline literal:
                        AddText(literal.Content.ToString(), style);
                        break;

                    case CodeInline code:
                        AddText(code.Content, style);
                        break;

                    case LinkInline link when link.IsImage:
                        AddImage(link);
                        break;

                    case LinkInline link:
                        AddLinkText(plainText(link), link);
                        break;

                    case EmphasisInline emphasis:
                        bool strong = emphasis.DelimiterCount >= 2;
                        addInlines(emphasis, t =>
                        {
                            style?.Invoke(t);
                            t.Font = new FontUsage(t.Font.Family, t.Font.Size, strong ? "Bold" : t.Font.Weight, t.Font.Italics || !strong, t.Font.FixedWidth);
                        });
                        break;

                    case LineBreakInline lineBreak:
                        if (lineBreak.IsHard)
                            NewLine();
                        else
                            AddText(" ", style);
                        break;

                    case AutolinkInline autolink:
                        AddText(autolink.Url, style);
                        break;

                    case HtmlEntityInline entity:
                        AddText(entity.Transcoded.ToString(), style);
                        break;

                    case ContainerInline nested:
                        addInlines(nested, style);
                        break;
                }
            }
        }

        private static string plainText(ContainerInline container)
        {
            var builder = new StringBuilder();

            foreach (var inline in container)
            {
                switch (inline)
                {
                    case LiteralInline literal:
                        builder.Append(literal.Content.ToString());
                        break;

                    case CodeInline code:
                        builder.Append(code.Content);
                        break;

                    case ContainerInline nested:
                        builder.Append(plainText(nested));
                        break;
                }
            }

            return builder.ToString();
        }
    }
}
