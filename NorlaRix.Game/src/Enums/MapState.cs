/*
 * Download and availability states a map can be in.
 */
namespace NorlaRix.Game.Enums;

public enum MapState
{
    Available,
    Downloading,
    Downloaded,
    Unavailable,
    OutOfDate
}
