// A stand-in for osu!framework: which keys are held.
using osuTK.Input;

namespace osu.Framework.Input.States
{
    /// <summary>
    /// Lacks osu!framework's SuperPressed, which reports a held Windows or Command key.
    /// </summary>
    public class KeyboardState
    {
        public ButtonStates<Key> Keys { get; } = new ButtonStates<Key>();

        public bool ControlPressed => Keys.IsPressed(Key.ControlLeft) || Keys.IsPressed(Key.ControlRight);

        public bool ShiftPressed => Keys.IsPressed(Key.ShiftLeft) || Keys.IsPressed(Key.ShiftRight);

        public bool AltPressed => Keys.IsPressed(Key.AltLeft) || Keys.IsPressed(Key.AltRight);
    }
}
