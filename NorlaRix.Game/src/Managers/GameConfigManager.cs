/*
 * Registers the default value for each main game setting handled by the base ini config manager.
 * The defaults mix booleans, floats, enums and strings. The class is marked as a dependency
 * injection candidate.
 */
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using osu.Framework.Allocation;
using osu.Framework.Configuration;
using osu.Framework.Platform;

namespace NorlaRix.Game.Managers
{
    public class GameConfigManager : IniConfigManager<MainSettings>, IDependencyInjectionCandidate
    {
        public GameConfigManager(Storage storage)
            : base(storage)
        {
        }

        protected override void InitialiseDefaults()
        {
            SetDefault(MainSettings.Shaders, true);
            SetDefault(MainSettings.ShowFps, false);
            SetDefault(MainSettings.DiscordRPC, true);
            SetDefault(MainSettings.WarnEpilepsy, true);
            // The open channel list is stored as a plain string and starts as the text of an empty
            // list.
            SetDefault(MainSettings.OpenChannels, "[]");
            SetDefault(MainSettings.BeatmapBackground, true);
            SetDefault(MainSettings.MobileArea, MobileArea.Horizontal);
            SetDefault(MainSettings.AudioOffset, 0.0f);
            SetDefault(MainSettings.TrackSpeed, 3.0f);
            // The status is stored as the enum member's name in lowercase, so UserStatus.Online
            // becomes the string "online".
            SetDefault(MainSettings.LastStatus, Enum.GetName(UserStatus.Online).ToLowerInvariant());
            SetDefault(MainSettings.SharePresence, true);
            SetDefault(MainSettings.UpdateFeed, UpdateFeed.Latest);
        }
    }
}
