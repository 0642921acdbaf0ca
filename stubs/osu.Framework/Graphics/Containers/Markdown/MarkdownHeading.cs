// A stand-in for osu!framework: a markdown heading, its text larger and bold by level (1 largest).
using Markdig.Syntax;
using osu.Framework.Graphics.Sprites;

namespace osu.Framework.Graphics.Containers.Markdown
{
    public partial class MarkdownHeading : CompositeDrawable
    {
        private readonly HeadingBlock headingBlock;

        public MarkdownHeading(HeadingBlock headingBlock)
        {
            this.headingBlock = headingBlock;

            RelativeSizeAxes = Axes.X;
            AutoSizeAxes = Axes.Y;
        }

        /// <summary>How much larger than the text font a heading of the level is.</summary>
        private static float fontScaleByLevel(int level)
        {
            switch (level)
            {
                case 1:
                    return 2;

                case 2:
                    return 1.6f;

                case 3:
                    return 1.3f;

                default:
                    return 1.1f;
            }
        }

        /// <summary>Builds the heading's text with the container's text flow and fonts.</summary>
        internal void Populate(MarkdownContainer owner)
        {
            var flow = owner.CreateTextFlow();
            flow.Owner = owner;
            flow.RelativeSizeAxes = Axes.X;
            flow.AutoSizeAxes = Axes.Y;

            float scale = fontScaleByLevel(headingBlock.Level);
            flow.TextCreated = t => t.Font = new FontUsage(t.Font.Family, t.Font.Size * scale, "Bold", t.Font.Italics, t.Font.FixedWidth);

            if (headingBlock.Inline != null)
                flow.AddInlineText(headingBlock.Inline);

            InternalChild = flow;
        }
    }
}
