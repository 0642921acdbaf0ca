/*
 * Turns editor enum values into what the interface shows: a hit sound becomes a FontAwesome icon
 * and a localised label, and an editor screen becomes a localised name. Each method is a switch
 * expression over the enum's four named values. Any other value, such as an integer cast to the
 * enum, throws ArgumentOutOfRangeException.
 */
using System;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Localisation.Strings.Screens;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Utils;

/// <summary>
/// Display names and icons of the editor's enums. A hit sound's file name is in Common, beside the
/// enum.
/// </summary>
public static class EditorEnumExtensions
{
    /// <summary>
    /// A NoteHitSound value added later needs an arm both here and in GetLabel, or showing it
    /// throws.
    /// </summary>
    public static IconUsage GetIcon(this NoteHitSound hitSound) => hitSound switch
    {
        NoteHitSound.Normal => FontAwesome.Solid.Circle,
        NoteHitSound.Snare => FontAwesome.Solid.Square,
        NoteHitSound.Clap => FontAwesome.Solid.Bolt,
        NoteHitSound.Final => FontAwesome.Solid.Fire,
        _ => throw new ArgumentOutOfRangeException(nameof(hitSound), hitSound, null)
    };

    public static LocalisableString GetLabel(this NoteHitSound hitSound) => hitSound switch
    {
        NoteHitSound.Normal => EditorStrings.HitSoundNormal,
        NoteHitSound.Snare => EditorStrings.HitSoundSnare,
        NoteHitSound.Clap => EditorStrings.HitSoundClap,
        NoteHitSound.Final => EditorStrings.HitSoundFinish,
        _ => throw new ArgumentOutOfRangeException(nameof(hitSound), hitSound, null)
    };

    /// <summary>
    /// Likewise, a new EditorScreens value throws here until it is given an arm.
    /// </summary>
    public static LocalisableString GetLocalisableName(this EditorScreens screen) => screen switch
    {
        EditorScreens.Setup => EditorStrings.Setup,
        EditorScreens.Timing => EditorStrings.Timing,
        EditorScreens.Compose => EditorStrings.Compose,
        EditorScreens.Design => EditorStrings.Design,
        _ => throw new ArgumentOutOfRangeException(nameof(screen), screen, null)
    };
}
