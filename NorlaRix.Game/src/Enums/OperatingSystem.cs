/*
 * Known operating systems. MacOS is an alias that shares Mac's value 3, so Android is 4.
 */
namespace NorlaRix.Game.Enums;

public enum OperatingSystem
{
    Unknown,
    Windows,
    Linux,
    Mac,
    MacOS = Mac,
    Android,
    IOS
}
