namespace NorlaRix.Common.Enums.Online;

/// <summary>
/// Values are implicit from 0, so reordering changes stored numbers.
/// </summary>
public enum UserStatus
{
    Offline,
    Away,
    Occupied,
    Online
}
