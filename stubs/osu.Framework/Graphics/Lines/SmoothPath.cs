// A stand-in for osu!framework: a path drawn with smoothed edges (the same as Path here, as nothing is drawn).
namespace osu.Framework.Graphics.Lines
{
    public partial class SmoothPath : Path
    {
    }
}
