/*
 * Where a notification comes from, System being value 0.
 */
namespace NorlaRix.Game.Enums;

public enum NotificationSource
{
    System,
    Server,
    Updater,
    Chat,
    Network,
    SDK,
}
