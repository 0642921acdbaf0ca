// A stand-in for osu!framework: fills its parent and scales its content so that the content keeps TargetDrawSize along the tighter axis.
using System;
using osuTK;

namespace osu.Framework.Graphics.Containers
{
    public class DrawSizePreservingFillContainer : Container
    {
        private readonly Container content;

        protected override Container<Drawable> Content => content;

        /// <summary>The size the content is laid out for.</summary>
        public Vector2 TargetDrawSize = new Vector2(1024, 768);

        public DrawSizePreservingFillContainer()
        {
            RelativeSizeAxes = Axes.Both;
            AddInternal(content = new Container { RelativeSizeAxes = Axes.Both });
        }

        protected override void Update()
        {
            base.Update();

            Vector2 ratio = new Vector2(DrawWidth / TargetDrawSize.X, DrawHeight / TargetDrawSize.Y);
            float scale = Math.Min(ratio.X, ratio.Y);
            if (scale <= 0 || float.IsNaN(scale) || float.IsInfinity(scale))
                return;

            content.Scale = new Vector2(scale);
            content.Size = new Vector2(1 / scale);
        }
    }
}
