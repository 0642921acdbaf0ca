/*
 * The two kinds of chat smart selector, emotes and pings.
 */
namespace NorlaRix.Game.Enums.Online.Chat;

public enum MessageIntegrationSmartSelectorType
{
    Emotable,
    Ping
}
