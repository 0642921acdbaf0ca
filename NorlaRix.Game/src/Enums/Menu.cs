/*
 * Lists the game's screens; Unknown comes first, so it is the default value.
 */
namespace NorlaRix.Game.Enums;

public enum Menu
{
    Unknown,
    MainMenu,
    SongSelect,
    Play,
    Ranking,
    Editor
}
