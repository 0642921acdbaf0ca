/*
 * Severity levels for a notification, from Info, the default value, up to Error.
 */
namespace NorlaRix.Game.Enums;

public enum NotificationType
{
    Info,
    Success,
    Warning,
    Error,
}
