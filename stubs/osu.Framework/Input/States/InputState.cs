// A stand-in for osu!framework: the state of every input device at one moment.
namespace osu.Framework.Input.States
{
    public class InputState
    {
        public MouseState Mouse { get; } = new MouseState();

        public KeyboardState Keyboard { get; } = new KeyboardState();

        public JoystickState Joystick { get; } = new JoystickState();
    }
}
