// A stand-in for osu!framework: marks a drawable that follows the mouse position every frame.
namespace osu.Framework.Input
{
    public interface IRequireHighFrequencyMousePosition
    {
    }
}
