namespace NorlaRix.Common.Enums;

/// <summary>
/// Severity of a notification. Values are implicit from 0, so inserting or reordering members
/// shifts every later value.
/// </summary>
public enum NotificationType
{
    /// <summary>
    /// Informational notifications.
    /// </summary>
    Info,

    /// <summary>
    /// Success notifications.
    /// </summary>
    Success,

    /// <summary>
    /// Warning notifications.
    /// </summary>
    Warning,

    /// <summary>
    /// Failure / error notifications.
    /// </summary>
    Error,
}
