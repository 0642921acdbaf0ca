// A stand-in for osu!framework: easing curves for transforms (see Utils/Interpolation.ApplyEasing).
namespace osu.Framework.Graphics
{
    public enum Easing
    {
        None,
        Out,
        In,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InSine,
        OutSine,
        InOutSine,
        InOutCirc,
        InElastic,
        OutElastic,
        OutElasticHalf,
        OutElasticQuarter,
        InOutElastic,
        InBounce,
        OutBounce,
        InOutBounce,
    }
}
