/*
 * Tests MessageIntegrationsEngine parsing: the colour name in an emote tag must be matched
 * regardless of case, and an emoticon written against a word must not be split out as an emote.
 */
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using osu.Framework.Graphics;

namespace NorlaRix.Tests;

public class EmoteTests
{
    [Fact]
    public void EmoteColourNamesAreReadWhateverTheirCase()
    {
        var engine = new MessageIntegrationsEngine();

        Assert.Equal(Colour4.Red, engine.ParseEmote("<emote:font-awesome:heart:Red>").Colour);
        Assert.Equal(Colour4.Red, engine.ParseEmote("<emote:font-awesome:heart:red>").Colour);
    }

    [Fact]
    public void EmoticonStuckToAWordStaysPlainText()
    {
        var segments = new MessageIntegrationsEngine().ParseText("see you:)").ToList();

        // The text splits at the space into "see" and "you:)"; Item2 holds each segment's text and
        // Item3 its type.
        Assert.Equal(["see", "you:)"], segments.Select(segment => segment.Item2));
        Assert.All(segments, segment => Assert.Equal(MessageSegmentType.None, segment.Item3));
    }
}
