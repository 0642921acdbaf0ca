// A stand-in for osu!framework: the Font Awesome icons the game names (the characters are distinct private-use codepoints, no real glyphs).
namespace osu.Framework.Graphics.Sprites
{
    public static class FontAwesome
    {
        public static class Solid
        {
            /// <summary>
            /// These characters run on from 0xE000 in declaration order through Solid, Regular and
            /// Brands, so no two icons share one; they do not match the codepoints the framework's
            /// FontAwesome gives the same names.
            /// </summary>
            private static IconUsage get(int icon) => new IconUsage((char)icon, "FontAwesome", "Solid");

            public static IconUsage Adjust => get(0xE000);
            public static IconUsage AngleDoubleDown => get(0xE001);
            public static IconUsage Angry => get(0xE002);
            public static IconUsage ArrowDown => get(0xE003);
            public static IconUsage ArrowUp => get(0xE004);
            public static IconUsage ArrowsAltH => get(0xE005);
            public static IconUsage ArrowsAltV => get(0xE006);
            public static IconUsage Backward => get(0xE007);
            public static IconUsage Ban => get(0xE008);
            public static IconUsage Bolt => get(0xE009);
            public static IconUsage Book => get(0xE00A);
            public static IconUsage Bookmark => get(0xE00B);
            public static IconUsage Box => get(0xE00C);
            public static IconUsage CaretDown => get(0xE00D);
            public static IconUsage CaretLeft => get(0xE00E);
            public static IconUsage CaretUp => get(0xE00F);
            public static IconUsage Check => get(0xE010);
            public static IconUsage CheckCircle => get(0xE011);
            public static IconUsage ChevronCircleLeft => get(0xE012);
            public static IconUsage ChevronCircleRight => get(0xE013);
            public static IconUsage ChevronDown => get(0xE014);
            public static IconUsage ChevronLeft => get(0xE015);
            public static IconUsage ChevronRight => get(0xE016);
            public static IconUsage ChevronUp => get(0xE017);
            public static IconUsage Circle => get(0xE018);
            public static IconUsage CodeBranch => get(0xE019);
            public static IconUsage Cog => get(0xE01A);
            public static IconUsage Comment => get(0xE01B);
            public static IconUsage Comments => get(0xE01C);
            public static IconUsage CompactDisc => get(0xE01D);
            public static IconUsage Copy => get(0xE01E);
            public static IconUsage Desktop => get(0xE01F);
            public static IconUsage Dizzy => get(0xE020);
            public static IconUsage Download => get(0xE021);
            public static IconUsage Dumpster => get(0xE022);
            public static new IconUsage Equals => get(0xE023);
            public static IconUsage ExclamationCircle => get(0xE024);
            public static IconUsage ExclamationTriangle => get(0xE025);
            public static IconUsage File => get(0xE026);
            public static IconUsage FileAlt => get(0xE027);
            public static IconUsage FileArchive => get(0xE028);
            public static IconUsage FileAudio => get(0xE029);
            public static IconUsage FileCode => get(0xE02A);
            public static IconUsage FileImage => get(0xE02B);
            public static IconUsage FileImport => get(0xE02C);
            public static IconUsage FileVideo => get(0xE02D);
            public static IconUsage Fire => get(0xE02E);
            public static IconUsage Flushed => get(0xE02F);
            public static IconUsage Folder => get(0xE030);
            public static IconUsage FolderOpen => get(0xE031);
            public static IconUsage FolderPlus => get(0xE032);
            public static IconUsage Font => get(0xE033);
            public static IconUsage Forward => get(0xE034);
            public static IconUsage Frown => get(0xE035);
            public static IconUsage FrownOpen => get(0xE036);
            public static IconUsage Gamepad => get(0xE037);
            public static IconUsage Globe => get(0xE038);
            public static IconUsage Grimace => get(0xE039);
            public static IconUsage Grin => get(0xE03A);
            public static IconUsage GrinAlt => get(0xE03B);
            public static IconUsage GrinBeam => get(0xE03C);
            public static IconUsage GrinBeamSweat => get(0xE03D);
            public static IconUsage GrinHearts => get(0xE03E);
            public static IconUsage GrinSquint => get(0xE03F);
            public static IconUsage GrinSquintTears => get(0xE040);
            public static IconUsage GrinStars => get(0xE041);
            public static IconUsage GrinTears => get(0xE042);
            public static IconUsage GrinTongue => get(0xE043);
            public static IconUsage GrinTongueSquint => get(0xE044);
            public static IconUsage GrinTongueWink => get(0xE045);
            public static IconUsage GrinWink => get(0xE046);
            public static IconUsage Hdd => get(0xE047);
            public static IconUsage Heart => get(0xE048);
            public static IconUsage Home => get(0xE049);
            public static IconUsage Image => get(0xE04A);
            public static IconUsage Inbox => get(0xE04B);
            public static IconUsage InfoCircle => get(0xE04C);
            public static IconUsage Keyboard => get(0xE04D);
            public static IconUsage KissWinkHeart => get(0xE04E);
            public static IconUsage Laugh => get(0xE04F);
            public static IconUsage LevelDownAlt => get(0xE050);
            public static IconUsage Link => get(0xE051);
            public static IconUsage Lock => get(0xE052);
            public static IconUsage LockOpen => get(0xE053);
            public static IconUsage MehRollingEyes => get(0xE054);
            public static IconUsage Memory => get(0xE055);
            public static IconUsage Microchip => get(0xE056);
            public static IconUsage Minus => get(0xE057);
            public static IconUsage MousePointer => get(0xE058);
            public static IconUsage Music => get(0xE059);
            public static IconUsage NetworkWired => get(0xE05A);
            public static IconUsage Palette => get(0xE05B);
            public static IconUsage Pause => get(0xE05C);
            public static IconUsage PencilAlt => get(0xE05D);
            public static IconUsage Play => get(0xE05E);
            public static IconUsage Plus => get(0xE05F);
            public static IconUsage Question => get(0xE060);
            public static IconUsage QuestionCircle => get(0xE061);
            public static IconUsage SadCry => get(0xE062);
            public static IconUsage SadTear => get(0xE063);
            public static IconUsage Search => get(0xE064);
            public static IconUsage Server => get(0xE065);
            public static IconUsage Smile => get(0xE066);
            public static IconUsage SmileBeam => get(0xE067);
            public static IconUsage SmileWink => get(0xE068);
            public static IconUsage SortDown => get(0xE069);
            public static IconUsage Spinner => get(0xE06A);
            public static IconUsage Square => get(0xE06B);
            public static IconUsage StepBackward => get(0xE06C);
            public static IconUsage StepForward => get(0xE06D);
            public static IconUsage StoreAlt => get(0xE06E);
            public static IconUsage Surprise => get(0xE06F);
            public static IconUsage TachometerAlt => get(0xE070);
            public static IconUsage Tag => get(0xE071);
            public static IconUsage Tasks => get(0xE072);
            public static IconUsage Times => get(0xE073);
            public static IconUsage TimesCircle => get(0xE074);
            public static IconUsage Tired => get(0xE075);
            public static IconUsage Trash => get(0xE076);
            public static IconUsage TrashAlt => get(0xE077);
            public static IconUsage Trophy => get(0xE078);
            public static IconUsage Undo => get(0xE079);
            public static IconUsage Unlink => get(0xE07A);
            public static IconUsage User => get(0xE07B);
            public static IconUsage UserFriends => get(0xE07C);
            public static IconUsage UserLock => get(0xE07D);
            public static IconUsage VolumeMute => get(0xE07E);
            public static IconUsage VolumeUp => get(0xE07F);
        }

        public static class Regular
        {
            private static IconUsage get(int icon) => new IconUsage((char)icon, "FontAwesome", "Regular");

            public static IconUsage CheckCircle => get(0xE080);
            public static IconUsage Circle => get(0xE081);
            public static IconUsage Clock => get(0xE082);
            public static IconUsage Eye => get(0xE083);
            public static IconUsage EyeSlash => get(0xE084);
            public static IconUsage TimesCircle => get(0xE085);
        }

        public static class Brands
        {
            private static IconUsage get(int icon) => new IconUsage((char)icon, "FontAwesome", "Brands");

            public static IconUsage Usb => get(0xE086);
        }
    }
}
