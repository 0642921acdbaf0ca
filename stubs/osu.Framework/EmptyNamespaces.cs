// A stand-in for osu!framework: namespaces the game imports without using anything from them.
namespace osu.Framework.Containers
{
    /// <summary>
    /// An empty marker, where osu!framework defines real types in these namespaces.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.Animations
{
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.Graphics.Animations
{
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.Graphics.Cursor
{
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.Graphics.Pooling
{
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.IO.Ipc
{
    internal static class NamespaceMarker
    {
    }
}

namespace osu.Framework.Configuration.Tracking
{
    internal static class NamespaceMarker
    {
    }
}
