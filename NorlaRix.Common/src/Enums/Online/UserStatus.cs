namespace NorlaRix.Common.Enums.Online;

/// <summary>
/// Values are implicit from 0, so reordering changes stored numbers.
/// </summary>
public enum UserStatus
{
    Offline,
    Away,
    Occupied,
    Online,

    // Other names callers use. Invisible (or Hidden) is shown to others as offline.
    Invisible = Offline,
    Hidden = Offline,
    Afk = Away,
    AFK = Away,
    Dnd = Occupied,
    DND = Occupied,
    DoNotDisturb = Occupied
}
