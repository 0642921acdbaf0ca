// A stand-in for osu!framework: the buttons of a joystick or gamepad.
namespace osu.Framework.Input
{
    public enum JoystickButton
    {
        Button1,
        Button2,
        Button3,
        Button4,
        Button5,
        Button6,
        Button7,
        Button8,
        GamePadA,
    }
}
