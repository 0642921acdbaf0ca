// A stand-in for osu!framework: the mouse input source and its settings.
using osu.Framework.Bindables;

namespace osu.Framework.Input.Handlers.Mouse
{
    public class MouseHandler : InputHandler
    {
        public BindableBool UseRelativeMode { get; } = new BindableBool();
    }
}
