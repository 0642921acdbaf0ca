// A stand-in for osu!framework: a markdown table, one row under another, its columns sharing the width equally (the header row bold).
using System;
using System.Linq;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using osu.Framework.Graphics.Sprites;

namespace osu.Framework.Graphics.Containers.Markdown
{
    public partial class MarkdownTable : CompositeDrawable
    {
        public MarkdownTable(Table table, MarkdownContainer owner)
        {
            RelativeSizeAxes = Axes.X;
            AutoSizeAxes = Axes.Y;

            var rows = table.OfType<TableRow>().ToList();
            int columns = Math.Max(1, rows.Count == 0 ? 1 : rows.Max(r => r.Count));

            var flow = new FillFlowContainer
            {
                Direction = FillDirection.Vertical,
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
            };

            foreach (var row in rows)
            {
                var rowContainer = new Container
                {
                    RelativeSizeAxes = Axes.X,
                    AutoSizeAxes = Axes.Y,
                };

                int column = 0;

                foreach (var cell in row.OfType<TableCell>())
                {
                    var cellFlow = owner.CreateTextFlow();
                    cellFlow.Owner = owner;
                    cellFlow.RelativeSizeAxes = Axes.X;
                    cellFlow.AutoSizeAxes = Axes.Y;
                    cellFlow.RelativePositionAxes = Axes.X;
                    cellFlow.Width = 1f / columns;
                    cellFlow.X = (float)column / columns;

                    if (row.IsHeader)
                        cellFlow.TextCreated = t => t.Font = new FontUsage(t.Font.Family, t.Font.Size, "Bold", t.Font.Italics, t.Font.FixedWidth);

                    foreach (var paragraph in cell.OfType<ParagraphBlock>())
                    {
                        if (paragraph.Inline != null)
                            cellFlow.AddInlineText(paragraph.Inline);
                    }

                    rowContainer.Add(cellFlow);
                    column += Math.Max(1, cell.ColumnSpan);
                }

                flow.Add(rowContainer);
            }

            InternalChild = flow;
        }
    }
}
