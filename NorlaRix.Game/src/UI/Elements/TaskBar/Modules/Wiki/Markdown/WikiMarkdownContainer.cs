/*
 * A markdown view that renders text in Varela at size 20, colours headings by level and supplies
 * WikiMarkdownTextFlow for text, so that links and images get the wiki's own handling.
 */
using NorlaRix.Game.Constants;
using Markdig.Extensions.Tables;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers.Markdown;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Markdown;

public partial class WikiMarkdownContainer : MarkdownContainer
{
    public override SpriteText CreateSpriteText() => new SpriteText
    {
        Font = new FontUsage("Varela", 20)
    };

    protected override MarkdownHeading CreateHeading(Markdig.Syntax.HeadingBlock headingBlock)
    {
        // The base heading is built first, so only its colour is changed here: level 1 gets the
        // secondary colour, levels 2 and 3 the subtle variant, and any deeper level white.
        MarkdownHeading heading = base.CreateHeading(headingBlock);

        heading.Colour = headingBlock.Level switch
        {
            1 => GameColors.Secondary,
            2 => GameColors.SecondarySubtle,
            3 => GameColors.SecondarySubtle,
            _ => Colour4.White
        };
        return heading;
    }

    public override MarkdownTextFlowContainer CreateTextFlow()
    {
        return new WikiMarkdownTextFlow();
    }
}
