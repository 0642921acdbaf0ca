/*
 * Supplies emote glyphs from the Font Awesome solid icon font under the source key "font-awesome".
 * Search turns a query into suggestion entries, each with a glyph preview and an insertable tag.
 * GetEmoteSprite draws a parsed emote. Both convert the kebab-case name with KebabToPascalCase and
 * read the matching FontAwesome.Solid property through GetIconUsage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using NorlaRix.Game.Utils;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes.Sources.Emotes;

public class FontAwesomeRegularSource : IEmoteSource

{
    /// <summary>
    /// Only names listed here are drawn as glyphs. Each must convert to an existing
    /// FontAwesome.Solid property, or GetIconUsage throws when that name is reached.
    /// </summary>
    public List<string> EmoteNames { get; } =
    [
        "heart", "smile", "smile-wink", "laugh", "sad-tear", "grin-squint-tears", "grin-hearts", "grin-stars", "grin-alt",
        "grin-beam", "grin-beam-sweat", "grin-squint", "grin-tears", "grin-tongue", "grin-tongue-squint",
        "grin-tongue-wink",
        "grin-wink", "kiss-wink-heart", "meh-rolling-eyes", "sad-cry", "angry", "dizzy", "flushed", "frown",
        "frown-open", "grimace", "grin", "grin-beam", "grin-beam-sweat", "grin-hearts", "grin-squint",
        "grin-squint-tears", "grin-stars", "grin-tears", "grin-tongue", "grin-tongue-squint", "grin-tongue-wink",
        "grin-wink", "sad-cry", "sad-tear", "smile-beam", "smile-wink", "surprise", "tired"
    ];

    public string Artist => "Font Awesome";
    public string ArtistURL => "https://fontawesome.com/";
    public string Source => "font-awesome";
    public string DisplayName => "Font Awesome 5";

    public Drawable Icon => new SpriteIcon
    {
        Icon = FontAwesome.Solid.GrinWink,
        Colour = GameColors.SecondarySubtle
    };

    public MessageIntegrationSmartSelectorType Type => MessageIntegrationSmartSelectorType.Emotable;

    /// <summary>
    /// The lowercased query must be a substring of the bare name, "font-awesome:name" or
    /// "emote:font-awesome:name". So "awesome:sm" finds "smile", and an empty query returns an
    /// entry for every list item. Entries are built lazily, in list order.
    /// </summary>
    public IEnumerable<SmartSelection> Search(string query)
    {
        foreach (var name in EmoteNames)
        {
            if (!name.Contains(query.ToLower()) &&
                !((Source + ":" + name).Contains(query.ToLower())) &&
                !(("emote:" + Source + ":" + name).Contains(query.ToLower()))) continue;

            var icon = new SpriteText
            {
                Text = GetIconUsage(name.KebabToPascalCase()).Icon.ToString(),
                Font = new FontUsage(FontAwesome.Solid.Font.FontName, 30)
            };

            // Value is a tag that ParseText recognises as an emote. It has no colour part, so it
            // parses as white.
            yield return new SmartSelection
            {
                FullSourceName = "emote:" + Source + ":" + name,
                DisplayName = name.KebabToPascalCase().SplitCamelCase(),
                Label = PelmerelNetworkStrings.Emote,
                Icon = icon,
                Source = DisplayName,
                Value = $"<emote:{Source}:{name}>",
                SearchableValue = name
            };
        }
    }

    public SpriteText GetEmoteSprite(Emote emote)
    {
        // A foreign source, a sticker, or a name not in the list gets a plain SpriteText of the
        // emote's text form instead of a glyph.
        if (emote.Source != Source || emote.IsSticker || !EmoteNames.Contains(emote.Name))
            return new SpriteText
            {
                Text = emote.ToString()
            };

        var icon = GetIconUsage(emote.Name.KebabToPascalCase());

        // Opacity(1f) forces full alpha, whatever alpha the parsed colour carried.
        return new EmoteSprite(emote)
        {
            Text = icon.Icon.ToString(),
            Font = new FontUsage(icon.FontName, 30),
            Colour = emote.Colour.Opacity(1f)
        };
    }

    /// <summary>
    /// Looks up a public static property by its exact, case-sensitive name. A missing name throws
    /// ArgumentException, which neither caller catches.
    /// </summary>
    private static IconUsage GetIconUsage(string propertyName)
    {
        var property = typeof(FontAwesome.Solid).GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public);
        if (property != null && property.GetGetMethod()!.IsStatic)
            return (IconUsage) property.GetValue(null)!;

        throw new ArgumentException("Property not found or is not static", propertyName);
    }
}
