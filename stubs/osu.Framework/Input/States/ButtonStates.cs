// A stand-in for osu!framework: which buttons (keys, mouse or joystick buttons) are held.
using System.Collections.Generic;

namespace osu.Framework.Input.States
{
    public class ButtonStates<TButton>
    {
        private readonly List<TButton> pressed = new List<TButton>();

        public bool IsPressed(TButton button) => pressed.Contains(button);

        public bool HasAnyButtonPressed => pressed.Count > 0;

        public void SetPressed(TButton button, bool isPressed)
        {
            if (isPressed && !pressed.Contains(button))
                pressed.Add(button);
            else if (!isPressed)
                pressed.Remove(button);
        }
    }
}
