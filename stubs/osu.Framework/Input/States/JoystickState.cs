// A stand-in for osu!framework: which joystick buttons are held.
namespace osu.Framework.Input.States
{
    public class JoystickState
    {
        public ButtonStates<JoystickButton> Buttons { get; } = new ButtonStates<JoystickButton>();
    }
}
