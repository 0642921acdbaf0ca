// A stand-in for osuTK (as used with osu!framework): a snapshot of the pressed keys.
using System.Collections.Generic;

namespace osuTK.Input
{
    public class KeyboardState
    {
        private readonly HashSet<Key> pressed = new HashSet<Key>();

        public KeyboardState(IEnumerable<Key> pressedKeys = null)
        {
            if (pressedKeys != null)
                pressed.UnionWith(pressedKeys);
        }

        public bool IsKeyDown(Key key) => pressed.Contains(key);
    }
}
