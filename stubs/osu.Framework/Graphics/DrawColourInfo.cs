// A stand-in for osu!framework: the colour and blending of a drawable as its draw node sees it.
using osu.Framework.Graphics.Colour;

namespace osu.Framework.Graphics
{
    public struct DrawColourInfo
    {
        public ColourInfo Colour;
        public BlendingParameters Blending;

        public DrawColourInfo(ColourInfo colour, BlendingParameters blending)
        {
            Colour = colour;
            Blending = blending;
        }
    }
}
