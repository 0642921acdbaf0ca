/*
 * An emotable source that lists sticker names and returns the texture for a given emote. It is
 * also a dependency injection candidate.
 */
using NorlaRix.Game.Models.Online.Chat;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Textures;
using System.Collections.Generic;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;

public interface IStickerSource : IEmotableSource, IDependencyInjectionCandidate
{
	List<string> StickerNames { get; }
	Texture GetSpriteTexture(Emote emote);
}
