namespace NorlaRix.Common.Beatmaps.Enums.Notes;

public static class NoteHitSoundExtensions
{
    /// <summary>
    /// Name of the hit sound's sample without extension: a map's "name.wav" or "name-group.wav",
    /// else the game's own "name.wav".
    /// </summary>
    public static string GetFileName(this NoteHitSound hitSound) => hitSound switch
    {
        NoteHitSound.Normal => "hitNormal",
        NoteHitSound.Snare => "hitSnare",
        NoteHitSound.Clap => "hitClap",
        NoteHitSound.Final => "hitFinish",
        _ => throw new ArgumentOutOfRangeException(nameof(hitSound), hitSound, null)
    };
}
