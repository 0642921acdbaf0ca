/*
 * Supported interface languages, each carrying a Description attribute that gives its display name
 * in that language, plus a Debug entry.
 */
using System.ComponentModel;

namespace NorlaRix.Game.Enums;

public enum Language
{
    [Description("English (Great Britain)")] EN_GB,
    [Description("Français")] FR_FR,
    [Description("Español")] ES_ES,
    [Description("日本語")] JA_JP,
    [Description("Русский")] RU_RU,
    [Description("Deutsch")] DE_DE,
    [Description("中文")] ZH_CN,
    [Description("Debug")] DEBUG
}
