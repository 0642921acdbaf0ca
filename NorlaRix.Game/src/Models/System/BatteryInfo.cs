namespace NorlaRix.Game.Models.System;

/// <summary>
/// The state of the device's battery, read each time it is asked; each platform provides its own.
/// </summary>
public abstract class BatteryInfo
{
    /// <summary>
    /// Charge from 0 to 1, or null when the device has no battery or it cannot be read.
    /// </summary>
    public abstract double? ChargeLevel { get; }

    /// <summary>
    /// Whether the device is running on its battery rather than on external power.
    /// </summary>
    public abstract bool UsingBattery { get; }
}
