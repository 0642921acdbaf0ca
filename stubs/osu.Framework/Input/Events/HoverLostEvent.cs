// A stand-in for osu!framework: the mouse left a drawable it was over.
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class HoverLostEvent : MouseEvent
    {
        public HoverLostEvent(InputState state)
            : base(state)
        {
        }
    }
}
