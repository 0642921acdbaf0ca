// A stand-in for osu!framework: where the mouse is and which of its buttons are held.
using osuTK;
using osuTK.Input;

namespace osu.Framework.Input.States
{
    public class MouseState
    {
        public Vector2 Position { get; set; }

        public ButtonStates<MouseButton> Buttons { get; } = new ButtonStates<MouseButton>();

        public bool IsPressed(MouseButton button) => Buttons.IsPressed(button);
    }
}
