// A stand-in for the SDL2 bindings (SDL2.SDL): only the members the game calls. This machine has
// no controller and no battery, and each call answers that, as SDL does on such a machine.
namespace SDL2;

public static class SDL
{
    public enum SDL_bool
    {
        SDL_FALSE = 0,
        SDL_TRUE = 1
    }

    public enum SDL_PowerState
    {
        SDL_POWERSTATE_UNKNOWN = 0,
        SDL_POWERSTATE_ON_BATTERY,
        SDL_POWERSTATE_NO_BATTERY,
        SDL_POWERSTATE_CHARGING,
        SDL_POWERSTATE_CHARGED
    }

    public static SDL_PowerState SDL_GetPowerInfo(out int secs, out int pct)
    {
        secs = -1;
        pct = -1;
        return SDL_PowerState.SDL_POWERSTATE_NO_BATTERY;
    }

    public static int SDL_NumJoysticks() => 0;

    public static SDL_bool SDL_IsGameController(int joystickIndex) => SDL_bool.SDL_FALSE;

    public static IntPtr SDL_GameControllerOpen(int joystickIndex) => IntPtr.Zero;

    public static int SDL_GameControllerRumble(IntPtr gamecontroller, ushort lowFrequencyRumble, ushort highFrequencyRumble, uint durationMs) => -1;

    public static void SDL_JoystickUpdate()
    {
    }
}
