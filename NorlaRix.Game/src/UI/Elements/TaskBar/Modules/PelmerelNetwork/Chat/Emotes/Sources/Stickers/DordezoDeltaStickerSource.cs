/*
 * Declares one concrete sticker pack of eight stickers under the source key "as-delta". Its
 * textures resolve under "Stickers/Delta/{Artist}/", and the heart sticker is reused as the pack
 * icon.
 */
using System.Collections.Generic;
using NorlaRix.Game.Enums.Online.Chat;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes.Sources.Stickers;

public class DordezoDeltaStickerSource : BaseStickerSource, IStickerSource

{
    public override List<string> StickerNames { get; } =
    [
        "announcement", "wave", "pout", "chilling", "thumbs-up", "thinking", "wanna-hug", "heart",
    ];

    public override string Artist => "Dordezo";
    public string ArtistURL => "https://dordezo.example/en";
    public override string Source => "as-delta";
    public override string DisplayName => "Delta";

    public MessageIntegrationSmartSelectorType Type => MessageIntegrationSmartSelectorType.Emotable;

    /// <summary>
    /// Reads the injected Textures, so it works only after the instance has been injected.
    /// </summary>
    public Drawable Icon => new Sprite
    {
        Texture = Textures.Get($"Stickers/{DisplayName}/{Artist}/heart.png")
    };
}
