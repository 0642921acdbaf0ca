// A stand-in for osu!framework: a markdown document, parsed with Markdig into drawables through the overridable Create… members.
using System.Linq;
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace osu.Framework.Graphics.Containers.Markdown
{
    public partial class MarkdownContainer : CompositeDrawable
    {
        /// <summary>The left indent of list items and quotes.</summary>
        private const float indent = 20;

        /// <summary>
        /// This stub's pipeline adds only pipe tables to Markdig's defaults, where osu!framework's
        /// own pipeline turns on further extensions.
        /// </summary>
        private static readonly MarkdownPipeline pipeline = new MarkdownPipelineBuilder().UsePipeTables().Build();

        private readonly FillFlowContainer document;

        public MarkdownContainer()
        {
            InternalChild = document = new FillFlowContainer
            {
                Direction = FillDirection.Vertical,
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
                Spacing = new Vector2(0, 10),
            };
        }

        private string text = string.Empty;

        /// <summary>The markdown shown; setting it rebuilds the document.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                buildDocument();
            }
        }

        /// <summary>The space around the document.</summary>
        public MarginPadding DocumentPadding
        {
            get => document.Padding;
            set => document.Padding = value;
        }

        public virtual SpriteText CreateSpriteText() => new SpriteText();

        public virtual MarkdownTextFlowContainer CreateTextFlow() => new MarkdownTextFlowContainer();

        protected virtual MarkdownHeading CreateHeading(HeadingBlock headingBlock) => new MarkdownHeading(headingBlock);

        private void buildDocument()
        {
            document.Clear();

            foreach (Block block in Markdig.Markdown.Parse(text, pipeline))
                addBlock(block, document, 0);
        }

        private void addBlock(Block block, Container<Drawable> container, int level)
        {
            switch (block)
            {
                case HeadingBlock headingBlock:
                    var heading = CreateHeading(headingBlock);
                    heading.Populate(this);
                    container.Add(heading);
                    break;

                case ParagraphBlock paragraphBlock:
                    container.Add(createParagraph(paragraphBlock, level, null));
                    break;

                case ListBlock listBlock:
                    int number = int.TryParse(listBlock.OrderedStart, out int start) ? start : 1;

                    foreach (var item in listBlock.OfType<ListItemBlock>())
                    {
                        string marker = listBlock.IsOrdered ? $"{number++}{listBlock.OrderedDelimiter} " : "• ";
                        var itemFlow = createSection(level + 1);

                        foreach (var child in item)
                        {
                            if (child is ParagraphBlock itemParagraph && marker != null)
                                itemFlow.Add(createParagraph(itemParagraph, level + 1, marker));
                            else
                                addBlock(child, itemFlow, level + 1);

                            marker = null;
                        }

                        container.Add(itemFlow);
                    }

                    break;

                case QuoteBlock quoteBlock:
                    var quote = createSection(level + 1);
                    foreach (var child in quoteBlock)
                        addBlock(child, quote, level + 1);
                    container.Add(quote);
                    break;

                case Table table:
                    container.Add(new MarkdownTable(table, this));
                    break;

                // A code block here is a plain text flow of its lines with no background or code
                // styling, unlike osu!framework's code block.
                case CodeBlock codeBlock:
                    var code = CreateTextFlow();
                    code.Owner = this;
                    code.RelativeSizeAxes = Axes.X;
                    code.AutoSizeAxes = Axes.Y;
                    for (int i = 0; i < codeBlock.Lines.Count; i++)
                    {
                        if (i > 0)
                            code.NewLine();
                        code.AddText(codeBlock.Lines.Lines[i].ToString());
                    }

                    container.Add(code);
                    break;

                case ThematicBreakBlock:
                    container.Add(new Box { RelativeSizeAxes = Axes.X, Height = 1 });
                    break;

                // Blocks that match no case here, such as HTML blocks, are dropped without a trace
                // in this stub, where osu!framework shows a placeholder for markdown it does not
                // implement.
                case ContainerBlock containerBlock:
                    foreach (var child in containerBlock)
                        addBlock(child, container, level);
                    break;
            }
        }

        /// <summary>A flow for nested blocks (list items, quotes), indented by their level.</summary>
        private FillFlowContainer createSection(int level) => new FillFlowContainer
        {
            Direction = FillDirection.Vertical,
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Spacing = new Vector2(0, 5),
            Padding = new MarginPadding { Left = indent },
        };

        private MarkdownTextFlowContainer createParagraph(ParagraphBlock paragraphBlock, int level, string marker)
        {
            var flow = CreateTextFlow();
            flow.Owner = this;
            flow.RelativeSizeAxes = Axes.X;
            flow.AutoSizeAxes = Axes.Y;

            if (marker != null)
                flow.AddText(marker);

            if (paragraphBlock.Inline != null)
                flow.AddInlineText(paragraphBlock.Inline);

            return flow;
        }
    }
}
