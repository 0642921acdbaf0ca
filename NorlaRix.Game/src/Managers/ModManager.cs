/*
 * Maps a Mods flag mask to display data (names, descriptions, two-letter tags, colours, score
 * multipliers and playback speed) and to the single mods it contains. ModsCount and ListMods split
 * a mask into its individual non-None enum values. The per-mod lookups use ModsCount first to
 * reject masks of the wrong size. The multiplier table in GetMultiplierForOne also drives both the
 * category grouping and the combined multiplier, so changing one value there can move a mod to a
 * different category.
 */
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Utils;
using osu.Framework.Graphics;
using osu.Framework.Localisation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRix.Game.Managers
{
    public static class ModManager
    {
        /// <summary>
        /// A new dictionary is built on each access, so changes made to the returned one are not
        /// kept. The None entry holds the mask of every mod, and ListMods() uses it as its list of
        /// all mods.
        /// </summary>
        public static Dictionary<Mods, Mods> Incompatible => new()
        {
            { Mods.None, Mods.Auto | Mods.Cinematic | Mods.SlowMo | Mods.NoMiss | Mods.Speedrun | Mods.Mirror | Mods.Hidden },
            { Mods.SlowMo, Mods.Speedrun },
            { Mods.NoMiss, Mods.None },
            { Mods.Speedrun, Mods.SlowMo },
            { Mods.Mirror, Mods.None },
            { Mods.Hidden, Mods.None },
            { Mods.Auto, Mods.Cinematic },
            { Mods.Cinematic, Mods.Auto },
        };

        /// <summary>
        /// Also rebuilt on each access, and grouped by multiplier. With the current table SlowMo
        /// (0.65) is Easier; NoMiss, Speedrun, Mirror and Hidden (1 or more) are Harder; Auto and
        /// Cinematic (0) are Spectate.
        /// </summary>
        public static Dictionary<string, List<Mods>> ModsCategory => new()
        {
            { "Easier", ListMods().Where(s => { float mp = GetMultiplierForOne(s); return mp < 1 && mp > 0; }).ToList() },
            { "Harder", ListMods().Where(s => GetMultiplierForOne(s) >= 1).ToList() },
            { "Spectate", ListMods().Where(s => GetMultiplierForOne(s) == 0).ToList() },
        };

        /// <summary>
        /// An empty mask reads "No Mod", a single mod gives its enum name passed through
        /// StringUtils.SplitCamelCase, and a mask of two or more mods throws.
        /// </summary>
        public static string GetName(Mods mod)
        {
            if (ModsCount(mod) == 0) return "No Mod";
            else if (ModsCount(mod) == 1)
                return StringUtils.SplitCamelCase(mod.ToString()); 
            else
                throw new Exception("Cannot have multiple mods here");
        }

        public static LocalisableString GetDescription(Mods mod)
        {
            // An empty mask has no description of its own, so the bug warning string is returned
            // instead.
            if (ModsCount(mod) == 0) return GlobalStrings.BugWarnContactDev;
            if (ModsCount(mod) > 1) throw new Exception("Cannot have multiple mods here");

            return mod switch
            {
                Mods.None => ModStrings.NoModDesc,
                Mods.SlowMo => ModStrings.SlowMoDesc,
                Mods.NoMiss => ModStrings.NoMissDesc,
                Mods.Speedrun => ModStrings.SpeedrunDesc,
                Mods.Mirror => ModStrings.MirrorDesc,
                Mods.Hidden => ModStrings.HiddenDesc,
                Mods.Auto => ModStrings.AutoDesc,
                Mods.Cinematic => ModStrings.CinematicDesc,
                _ => ModStrings.NoDescError
            };
        }

        public static string GetCapitals(Mods mod)
        {
            if (ModsCount(mod) == 0) throw new Exception("Cannot have multiple mods here");

            return mod switch
            {
                Mods.None => "NO",
                Mods.SlowMo => "SM",
                Mods.NoMiss => "NM",
                Mods.Speedrun => "SR",
                Mods.Mirror => "MR",
                Mods.Hidden => "HD",
                Mods.Auto => "AT",
                Mods.Cinematic => "CN",
                _ => "??"
            };
        }

        public static float GetMultiplierCombined(Mods mod)
        {
            // Mods whose multiplier is 0 (Auto and Cinematic) are skipped so they do not zero the
            // product. Speedrun|Hidden gives 1 × 1.15 × 1.12 = 1.288. An empty mask gives an empty
            // list and so stays at 1.
            return ListMods(mod).Where(m => GetMultiplierForOne(m) != 0).Aggregate(1f, (current, m) => current * GetMultiplierForOne(m));
        }

        public static float GetMultiplierForOne(Mods mod)
        {
            if (ModsCount(mod) == 0) throw new Exception("Cannot have multiple mods here");

            return mod switch
            {
                Mods.None => 1,
                Mods.SlowMo => .65f,
                Mods.NoMiss => 1,
                Mods.Speedrun => 1.15f,
                Mods.Mirror => 1.06f,
                Mods.Hidden => 1.12f,
                Mods.Auto => 0,
                Mods.Cinematic => 0,
                _ => throw new Exception("Unknown mod"),
            };
        }

        public static Mods[] ListMods(Mods mod)
        {
            if (ModsCount(mod) == 0) return Array.Empty<Mods>();

            // Each enum value whose bits overlap the mask is returned, in enum order, with None
            // left out.
            return Enum.GetValues<Mods>().Where(s => (mod & s) != 0 && s != Mods.None).ToArray();
        }

        public static Mods[] ListMods()
        {
            return ListMods(Incompatible[Mods.None]);
        }

        public static int ModsCount(Mods mod)
        {
            // This counts the enum values overlapping the mask, not the set bits.
            return Enum.GetValues<Mods>().Count(s => (s & mod) != 0 && s != Mods.None);
        }

        public static Colour4 GetModColour(Mods mod)
        {
            // An empty mask passes this check and falls through to GameColors.Primary, as do Auto
            // and Cinematic.
            if (ModsCount(mod) > 1) throw new Exception("Cannot have multiple mods here");

            if ((Mods.SlowMo & mod) != 0)
                return new Colour4(24, 177, 219, byte.MaxValue);

            if (((Mods.NoMiss | Mods.Speedrun | Mods.Mirror | Mods.Hidden) & mod) != 0)
                return new Colour4(255, 190, 61, 255);

            return GameColors.Primary;
        }

        public static float GetMapSpeed(Mods mods)
        {
            // SlowMo is tested first, so a mask holding both SlowMo and Speedrun plays at 0.75.
            // These speed factors are separate from the score multipliers above.
            if ((mods & Mods.SlowMo) != 0) return .75f;
            else if ((mods & Mods.Speedrun) != 0) return 1.25f;
            else return 1;
        }
    }
}
