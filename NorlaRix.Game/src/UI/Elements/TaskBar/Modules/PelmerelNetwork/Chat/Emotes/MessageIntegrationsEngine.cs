/*
 * Turns raw chat text into a sequence of typed segments for display, and serves search suggestions
 * from the discovered emote and sticker sources. Load creates an instance of each concrete
 * IEmotableSource in the running assembly, injects the ones that are injection candidates, and
 * files them by source key. ParseText later relies on those dictionaries to resolve tags. It
 * rewrites classic emoticons into emote tags, breaks the text into words and line breaks, and
 * classifies each word as emote, sticker, ping, URL or plain text. ParseEmote does the tag
 * parsing, and GetSmartSelection merges search results from the sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes.Sources.Emotes;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes.Sources.Stickers;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Ping;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;

public partial class MessageIntegrationsEngine : IDependencyInjectionCandidate
{
    [Resolved]
    private DependencyContainer Dependencies { get; set; } = null!;

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    /// <summary>
    /// Keyed by each source's Source string, for example "font-awesome". Only Load fills it, so it
    /// stays empty until Load has run.
    /// </summary>
    public Dictionary<string, IEmoteSource> EmoteSources { get; } = [];
    public Dictionary<string, IStickerSource> StickerSources { get; } = [];
    
    public List<ISmartSelectorElement> SmartSelectorElements { get; } = [];

    /// <summary>
    /// Built once by reflection over Colour4's static properties of type Colour4 and keyed by
    /// lowercased name, so "Red" is stored as "red". ParseEmote uses it for named colours.
    /// </summary>
    public Dictionary<string, Colour4> WebColourAssociations { get; } = typeof(Colour4).GetProperties()
        .Where(x => x.PropertyType == typeof(Colour4) && x.GetMethod!.IsStatic)
        .ToDictionary(x => x.Name.ToLower(), x => (Colour4) x.GetValue(null)!);

    /// <summary>
    /// Each emoticon is replaced by a full emote tag before splitting. Every target names an entry
    /// of the font-awesome source's EmoteNames and carries a hex colour.
    /// </summary>
    public Dictionary<string, string> WesternEmoticonsToFontAwesomeIcons { get; } = new()
    {
        {"<3", "<emote:font-awesome:heart:#FF0000>"},
        {":)", "<emote:font-awesome:smile:#FFA500>"},
        {";)", "<emote:font-awesome:smile-wink:#FFA500>"},
        {":D", "<emote:font-awesome:laugh:#FFA500>"},
        {":'(", "<emote:font-awesome:sad-tear:#FFA500>"},
        {"xD", "<emote:font-awesome:grin-squint-tears:#FFA500>"},
        {">:c", "<emote:font-awesome:angry:#FF0000>"},
        {"^^", "<emote:font-awesome:smile-beam:#FFA500>"}
    };

    /// <summary>
    /// Needs Dependencies resolved first, because it injects the sources that are candidates.
    /// ParseText and GetSmartSelection find no sources until this has run.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        var type = typeof(IEmotableSource);
        var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
            .Where(type.IsAssignableFrom);

        foreach (var t in types)
        {
            if (t.IsInterface || t.IsAbstract)
                continue;

            // Activator.CreateInstance needs a parameterless constructor on each discovered type;
            // without one it throws and loading stops.
            var source = (IEmotableSource) Activator.CreateInstance(t)!;
            // Every instance joins the search list, whether or not the switch below files it.
            SmartSelectorElements.Add(source);

            // Injection fills the source's [Resolved] members before the source is filed or
            // searched.
            if (source is IDependencyInjectionCandidate candidate)
                Dependencies.Inject(candidate);

            // Sticker sources are matched first, so a type that is both kinds is filed only as a
            // sticker source. A later type with the same Source key replaces an earlier one.
            switch (source)
            {
                case IStickerSource stickerSource:
                    StickerSources[stickerSource.Source] = stickerSource;
                    break;
                case IEmoteSource emoteSource:
                    EmoteSources[emoteSource.Source] = emoteSource;
                    break;
            }
        }
    }
    


    /// <summary>
    /// Returns one tuple per word or line break: the drawable to show (null for line breaks and
    /// stickers), the raw word, and the segment type. Results are produced lazily, so the
    /// dictionaries are read only as items are enumerated.
    /// </summary>
    public IEnumerable<(SpriteText, string, MessageSegmentType)> ParseText(string text)
    {
        foreach (var (key, value) in WesternEmoticonsToFontAwesomeIcons)
        {
            var western = key;
            var emote = value;
            // The lookarounds require whitespace or a text edge on both sides. So "hi :)" becomes
            // "hi <emote:font-awesome:smile:#FFA500>", while "a:)b" is left alone.
            text = Regex.Replace(text, $@"(?<!\S){Regex.Escape(western)}(?!\S)", emote);
        }

        // Runs of spaces give no empty words. TrimEntries also strips a newline at a word's edge,
        // so only newlines inside a space-free word become LineBreak segments.
        var splittedTextBase = text.Split(' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        List<string> splittedText = new();

        foreach (var part in splittedTextBase)
        {
            // Example: "one\ntwo" yields "one", "\n", "two". The "\n" marker is added only between
            // pieces, never after the last one.
            var lines = part.Split('\n');
            for (var index = 0; index < lines.Length; index++)
            {
                splittedText.Add(lines[index]);
                if (index < lines.Length - 1)
                    splittedText.Add("\n");
            }
        }

        foreach (var sequence in splittedText)
        {
            if (sequence == "\n")
            {
                yield return (null!, null!, MessageSegmentType.LineBreak);
                continue;
            }

            // Only the URL segment shows this shortened form. A 100-character link is displayed as
            // its first 74 characters plus "...", while a click still opens the full word.
            var displaySequence = sequence.Length > 75 ? sequence[..74] + "..." : sequence;

            // The pattern is not anchored, so it can match a tag inside a longer word. Group 1 is
            // the category, and group 2 runs greedily to the last '>'.
            var regex = new Regex(@"<([a-z-]+):(.+)>");
            var match = regex.Match(sequence);

            (SpriteText, string, MessageSegmentType) result = (new SpriteText
            {
                Text = sequence,
                Font = new FontUsage("Varela", 30)
            }, sequence, MessageSegmentType.None);

            // A word without a tag goes on to the URL check, and otherwise becomes the plain-text
            // result built above.
            if (match.Success)
            {
                var category = match.Groups[1].Value;
                switch (category)
                {
                    case "emote":
                        // Words ParseEmote rejects, for example "<emote:x>" or a tag followed by
                        // punctuation, stay plain text.
                        // Unknown sources fall back to plain text rather than failing.
                        if (TryParseEmote(sequence, out var emote) && EmoteSources.Keys.Contains(emote.Source))
                        {
                            yield return (EmoteSources[emote.Source].GetEmoteSprite(emote), sequence,
                                MessageSegmentType.Emote);
                        }
                        else
                            yield return result;

                        break;
                    case "sticker":
                        if (TryParseEmote(sequence, out var sticker) && StickerSources.Keys.Contains(sticker.Source))
                        {
                            // No drawable is made here; only the segment type and the sticker's
                            // ToString form are passed on.
                            yield return (null!, sticker.ToString(), MessageSegmentType.Sticker);
                        }
                        else
                            yield return result;

                        break;
                    case "ping":
                        // Everything after the first colon must parse as a Guid, for example
                        // "<ping:3f2504e0-4f89-11d3-9a0c-0305e82c3301>". Otherwise the word stays
                        // plain text.
                        var id = match.Groups[2].Value;
                        if (!Guid.TryParse(id, out _))
                        {
                            yield return result;
                            break;
                        }

                        yield return (new UserPingText(id), sequence, MessageSegmentType.Ping);
                        break;
                    default:
                        yield return result;
                        break;
                }
            }
            else if (Regex.IsMatch(sequence,
                         @"https?:\/\/(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&\/\/=]*)"))
                yield return (new ClickableText
                {
                    Text = displaySequence,
                    OriginColour = GameColors.PrimarySubtle,
                    HoverColour = GameColors.Primary,
                    Font = new FontUsage("Varela", 30),
                    OnClickEvents = () => { GameBase.Open(sequence); }
                }, sequence, MessageSegmentType.URL);
            else
                yield return result;
        }
    }

    /// <summary>
    /// Turns ParseEmote's ArgumentException into a false result, so a malformed tag degrades to
    /// plain text. Other exception types still propagate.
    /// </summary>
    private bool TryParseEmote(string emoteSignature, out Emote emote)
    {
        try
        {
            emote = ParseEmote(emoteSignature);
            return true;
        }
        catch (ArgumentException)
        {
            emote = default!;
            return false;
        }
    }

    public Emote ParseEmote(string emoteSignature)
    {
        if (!emoteSignature.StartsWith("<") || !emoteSignature.EndsWith(">"))
            throw new ArgumentException("Invalid emote signature");

        // Example: "<emote:font-awesome:heart:#FF0000>" splits into emote, font-awesome, heart and
        // #FF0000. Fewer than three parts is rejected, and parts beyond the fourth are ignored.
        var parts = emoteSignature[1..^1].Split(':');
        if (parts.Length < 3)
            throw new ArgumentException("Invalid emote signature");

        var emoteType = parts[0];
        var emoteSource = parts[1];
        var emoteName = parts[2];
        // With no fourth part, the colour is "white", which is then looked up by name in
        // WebColourAssociations.
        var emoteColour = parts.Length >= 4 ? parts[3] : "white";
        Colour4 colour;

        // Non-hex colours are looked up by lowercased Colour4 property name; unknown names fall
        // back to white.
        if (!emoteColour.StartsWith("#"))
            colour = WebColourAssociations.TryGetValue(emoteColour.ToLower(), out var value) ? value : Colour4.White;
        else
            colour = Colour4.FromHex(emoteColour);

        // Any type other than "emote", including "sticker", marks the result as a sticker. The
        // source and name are not checked against registered sources here.
        var emote = new Emote
        {
            Source = emoteSource,
            Name = emoteName,
            Colour = colour,
            IsSticker = emoteType != "emote"
        };

        return emote;
    }

    /// <summary>
    /// Yields matches from each source of the requested type in the order Load added them, one
    /// source's results after another, without removing duplicates.
    /// </summary>
    public IEnumerable<SmartSelection> GetSmartSelection(MessageIntegrationSmartSelectorType type, string query)
    {
        foreach (var source in SmartSelectorElements)
            if (source.Type == type)
                foreach (var selection in source.Search(query))
                    yield return selection;
    }
}
