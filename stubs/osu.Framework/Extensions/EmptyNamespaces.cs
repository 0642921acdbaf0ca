// A stand-in for osu!framework: extension namespaces the game imports without using anything from them.
namespace osu.Framework.Extensions.EnumExtensions
{
    internal static class EnumExtensions
    {
    }
}

namespace osu.Framework.Extensions.ObjectExtensions
{
    internal static class ObjectExtensions
    {
    }
}

namespace osu.Framework.Extensions.LocalisationExtensions
{
    internal static class LocalisationExtensions
    {
    }
}

namespace osu.Framework.Extensions.ImageExtensions
{
    internal static class ImageExtensions
    {
    }
}
