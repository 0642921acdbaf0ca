// A stand-in for osu!framework: a triangle whose sides stay equal (it keeps the width to height ratio of 2 : √3 when sized relatively).
using System;

namespace osu.Framework.Graphics.Shapes
{
    public partial class EquilateralTriangle : Triangle
    {
        public EquilateralTriangle()
        {
            FillMode = FillMode.Fit;
            FillAspectRatio = 2 / MathF.Sqrt(3);
        }
    }
}
