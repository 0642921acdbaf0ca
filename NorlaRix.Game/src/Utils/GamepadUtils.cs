/*
 * Opens a game controller through SDL on first use and rumbles it, sharing the last-hit time so
 * follow rumbles stay off for 200 ms after a hit.
 */
using SDL2;
using System;

namespace NorlaRix.Game.Utils;

public static class GamepadUtils
{
    public static nint Gamepad
    {
        get
        {
            if (_gamepad == IntPtr.Zero)
            {
                // The scan repeats on each access until a controller opens; with several
                // controllers, the highest index wins.
                for (int i = 0; i < SDL.SDL_NumJoysticks(); i++)
                {
                    if (SDL.SDL_IsGameController(i) == SDL.SDL_bool.SDL_TRUE)
                    {
                        _gamepad = SDL.SDL_GameControllerOpen(i);
                    }
                }
            }
            return _gamepad;
        }
    }

    private static nint _gamepad = IntPtr.Zero;

    private static long _hittime; // ms

    public static void RumbleHit()
    {
        // A hit within 200 ms of the previous one rumbles for 300 ms instead of 200.
        SDL.SDL_GameControllerRumble(Gamepad, 1000, 65534, (uint)(GameBase.UtcTime - _hittime > 200 ? 200 : 300));
        _hittime = GameBase.UtcTime;
    }

    public static void RumbleFollow()
    {
        if (GameBase.UtcTime - _hittime > 200) SDL.SDL_GameControllerRumble(Gamepad, 500, 35534, 50);
    }
}
