// A stand-in for osu!framework: the caret of a text box, which also covers the selection.
using osu.Framework.Graphics.Containers;
using osuTK;

namespace osu.Framework.Graphics.UserInterface
{
    public abstract partial class Caret : CompositeDrawable
    {
        /// <summary>
        /// Puts the caret at the position in the text container (X along the text, Y 0 at its centre line);
        /// with a selection width it covers the selection starting there instead.
        /// </summary>
        public abstract void DisplayAt(Vector2 position, float? selectionWidth);
    }
}
