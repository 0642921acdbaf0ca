// A stand-in for osu!framework: a screen that a screen stack can show.
using osu.Framework.Graphics;

namespace osu.Framework.Screens
{
    public interface IScreen : IDrawable
    {
    }
}
