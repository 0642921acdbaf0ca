// A stand-in for osu!framework: a masked container whose corner radius makes it a circle (or a pill).
namespace osu.Framework.Graphics.Containers
{
    public class CircularContainer : Container
    {
        public CircularContainer()
        {
            Masking = true;
        }

        protected override void Update()
        {
            base.Update();
            CornerRadius = System.Math.Min(DrawSize.X, DrawSize.Y) / 2f;
        }
    }
}
