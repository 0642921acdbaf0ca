/*
 * The views of the network panel, with Profile as the default.
 */
namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;

public enum View
{
    Profile,
    UserSettings,
    Chat,
    UserSearch,
    Leaderboard
}
