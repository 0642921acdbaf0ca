namespace NorlaRix.Game.Enums;

public enum MapStatus
{
    /// <summary>
    /// Explicit values run downward: UpToDate 2 to ToCheck -1, below NotPublished 0.
    /// </summary>
    UpToDate = 2,
    NeedsUpdate = 1,
    NotPublished = 0,
    ToCheck = -1,

    // The song selection's names: a map only in the local database has not been published, and a
    // map whose check could not reach the server is known only from the local copy.
    DatabaseMap = NotPublished,
    Cached = ToCheck
}
