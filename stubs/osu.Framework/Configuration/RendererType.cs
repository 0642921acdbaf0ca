// A stand-in for osu!framework: the graphics API asked for (nothing is drawn here, whichever it is).
namespace osu.Framework.Configuration
{
    public enum RendererType
    {
        Automatic,
        OpenGL,
        Direct3D11,
        Metal,
        Vulkan,
    }
}
