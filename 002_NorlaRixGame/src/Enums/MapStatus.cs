namespace NorlaRix.Game.Enums;

public enum MapStatus
{
    /// <summary>
    /// Explicit values run downward: UpToDate 2 to ToCheck -1, below NotPublished 0.
    /// </summary>
    UpToDate = 2,
    NeedsUpdate = 1,
    NotPublished = 0,
    ToCheck = -1
}
