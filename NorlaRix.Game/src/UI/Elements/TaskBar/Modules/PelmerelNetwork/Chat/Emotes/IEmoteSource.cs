/*
 * An emotable source that lists emote names and builds a SpriteText for a given emote.
 */
using System.Collections.Generic;
using NorlaRix.Game.Models.Online.Chat;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;

public interface IEmoteSource : IEmotableSource
{
	List<string> EmoteNames { get; }
	SpriteText GetEmoteSprite(Emote emote);
}
