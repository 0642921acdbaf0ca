// A stand-in for osu!framework: the mouse came over a drawable.
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class HoverEvent : MouseEvent
    {
        public HoverEvent(InputState state)
            : base(state)
        {
        }
    }
}
