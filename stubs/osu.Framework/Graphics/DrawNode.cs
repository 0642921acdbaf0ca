// A stand-in for osu!framework: a drawable's snapshot for drawing (inert: nothing is drawn; ApplyState still takes the transform and colour).
using System;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Rendering;

namespace osu.Framework.Graphics
{
    public class DrawNode : IDisposable
    {
        protected IDrawable Source { get; }

        /// <summary>Maps the source's local space to screen space (row vectors, translation in the last row).</summary>
        protected DrawInfo DrawInfo { get; private set; }

        protected DrawColourInfo DrawColourInfo { get; private set; }

        public bool IsDisposed { get; private set; }

        public DrawNode(IDrawable source)
        {
            Source = source;
        }

        /// <summary>Takes the source's current transform and colour.</summary>
        public virtual void ApplyState()
        {
            if (Source is not Drawable drawable)
                return;

            DrawInfo = new DrawInfo(drawable.DrawMatrix, drawable.DrawMatrixInverse);

            ColourInfo colour = drawable.Colour.MultiplyAlpha(drawable.Alpha);

            for (Drawable parent = drawable.Parent; parent != null; parent = parent.Parent)
            {
                ColourInfo parentColour = parent.Colour.MultiplyAlpha(parent.Alpha);
                parentColour.ApplyChild(colour);
                colour = parentColour;
            }

            DrawColourInfo = new DrawColourInfo(colour, drawable.Blending);
        }

        /// <summary>Draws with the given renderer (nothing to draw here; subclasses issue their own calls).</summary>
        protected virtual void Draw(IRenderer renderer)
        {
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            Dispose(true);
            IsDisposed = true;
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
