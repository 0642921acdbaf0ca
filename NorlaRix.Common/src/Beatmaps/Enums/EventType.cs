/*
 * Lists the three kinds of beatmap event: fever, timing point and speed change.
 */
namespace NorlaRix.Common.Beatmaps.Enums;

public enum EventType
{
    Fever,
    TimingPoint,
    SpeedChange
}
