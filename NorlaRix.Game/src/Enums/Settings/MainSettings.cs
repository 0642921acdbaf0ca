/*
 * Keys for the main settings, numbered from 0 in declaration order.
 */
namespace NorlaRix.Game.Enums.Settings;

public enum MainSettings
{
    Shaders,
    ShowFps,
    DiscordRPC,
    WarnEpilepsy,
    OpenChannels,
    MobileArea,
    BeatmapBackground,
    AudioOffset,
    TrackSpeed,
    LastStatus,
    SharePresence,
    UpdateFeed
}
