/*
 * Kinds of chat message segment, with None as the default value 0.
 */
namespace NorlaRix.Game.Enums.Online.Chat;

public enum MessageSegmentType
{
    None,
    LineBreak,
    URL,
    Emote,
    Sticker,
    Ping
}
