// A stand-in for osu!framework: a joystick button went down.
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class JoystickPressEvent : JoystickButtonEvent
    {
        public JoystickPressEvent(InputState state, JoystickButton button)
            : base(state, button)
        {
        }
    }
}
