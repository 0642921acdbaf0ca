/*
 * Input binding slots: None at 0, then ten keyboard slots and four gamepad slots in upper and
 * lower groups.
 */
namespace NorlaRix.Game.Enums.Settings;

public enum InputSettings
{
    None,

    KeyboardUpper1,
    KeyboardUpper2,
    KeyboardUpper3,
    KeyboardUpper4,
    KeyboardUpper5,
    KeyboardLower1,
    KeyboardLower2,
    KeyboardLower3,
    KeyboardLower4,
    KeyboardLower5,
    GamepadUpper1,
    GamepadUpper2,
    GamepadLower1,
    GamepadLower2
}
