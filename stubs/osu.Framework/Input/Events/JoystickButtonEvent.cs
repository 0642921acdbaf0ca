// A stand-in for osu!framework: an event about one joystick button.
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public abstract class JoystickButtonEvent : UIEvent
    {
        public JoystickButton Button { get; }

        protected JoystickButtonEvent(InputState state, JoystickButton button)
            : base(state)
        {
            Button = button;
        }
    }
}
