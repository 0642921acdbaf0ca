/*
 * An emote or sticker pack that the smart selector can search, carrying artist, artist link and
 * source strings plus an icon drawable.
 */
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using osu.Framework.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;

public interface IEmotableSource : ISmartSelectorElement
{
    string Artist { get; }
    string ArtistURL { get; }
    string Source { get; }

    Drawable Icon { get; }
}
