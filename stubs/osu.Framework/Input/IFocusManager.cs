// A stand-in for osu!framework: what changes which drawable has the keyboard focus.
using osu.Framework.Graphics;

namespace osu.Framework.Input
{
    public interface IFocusManager
    {
        bool ChangeFocus(Drawable potentialFocusTarget);
    }
}
