/*
 * The two selection menus, stickers and emotes.
 */
namespace NorlaRix.Game.Enums;

public enum ManualSelectionMenu
{
    Sticker,
    Emote,
}
