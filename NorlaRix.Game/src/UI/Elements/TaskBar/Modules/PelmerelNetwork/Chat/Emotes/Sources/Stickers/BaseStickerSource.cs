/*
 * Shared base for sticker packs. A derived class names its artist, source key, display name and
 * sticker list, and this class builds search suggestions and loads textures from
 * "Stickers/{DisplayName}/{Artist}/{name}.png". Textures is filled by dependency injection, so
 * Search and GetSpriteTexture need the instance injected first.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes.Sources.Stickers;

public abstract class BaseStickerSource
{
    [Resolved]
    protected TextureStore Textures { get; private set; } = null!;

    public abstract string Artist { get; }
    public abstract string Source { get; }
    public abstract string DisplayName { get; }

    public abstract List<string> StickerNames { get; }

    public IEnumerable<SmartSelection> Search(string query)
    {
        foreach (var name in StickerNames)
        {
            // The lowercased query must be a substring of the name, "source:name" or
            // "sticker:source:name". An empty query matches every sticker.
            if (!name.Contains(query.ToLower()) &&
                !((Source + ":" + name).Contains(query.ToLower())) &&
                !(("sticker:" + Source + ":" + name).Contains(query.ToLower()))) continue;
            
            // Each suggestion loads its own 30-unit preview from the texture store.
            var icon = new Sprite
            {
                Texture = Textures.Get($"Stickers/{DisplayName}/{Artist}/{name}.png"),
                Size = new Vector2(30)
            };
                
            yield return new SmartSelection
            {
                FullSourceName = "sticker:" + Source + ":" + name,
                DisplayName = name.KebabToPascalCase().SplitCamelCase(),
                Icon = icon,
                Label = PelmerelNetworkStrings.Sticker,
                Source = DisplayName,
                Value = $"<sticker:{Source}:{name}>",
                SearchableValue = name
            };
        }
    }

    /// <summary>
    /// Throws ArgumentException, before touching the texture store, when the emote's name, source
    /// or sticker flag does not fit this pack.
    /// </summary>
    public Texture GetSpriteTexture(Emote emote)
    {
        if (!StickerNames.Contains(emote.Name) || emote.Source != Source || !emote.IsSticker)
            throw new ArgumentException("Invalid emote.");

        return Textures.Get($"Stickers/{DisplayName}/{Artist}/{emote.Name}.png");
    }
}
