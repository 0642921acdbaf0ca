/*
 * Reports power state through SDL_GetPowerInfo, which is queried again on every property read.
 */
using NorlaRix.Game.Models.System;
using SDL2;

namespace NorlaRix.Desktop.Platform;

public class SDL2BatteryInfo : BatteryInfo
{
    public override double? ChargeLevel
    {
        get
        {
            SDL.SDL_GetPowerInfo(out _, out int percent);

            // SDL reports -1 when the percentage is unknown; any other value is scaled to a
            // fraction, so 85 becomes 0.85.
            if (percent == -1)
                return null;

            return percent / 100.0;
        }
    }

    public override bool UsingBattery
    {
        get
        {
            return SDL.SDL_GetPowerInfo(out _, out _) == SDL.SDL_PowerState.SDL_POWERSTATE_ON_BATTERY;
        }
    }
}
