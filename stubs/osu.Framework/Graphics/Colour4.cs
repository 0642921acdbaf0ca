// A stand-in for osu!framework: a colour with four float channels (0..1).
namespace osu.Framework.Graphics
{
    public partial struct Colour4
    {
        public float R, G, B, A;

        public Colour4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}
