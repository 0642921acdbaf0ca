// A stand-in for osu!framework: the platform's editing and document shortcuts, raised as key-binding actions.
namespace osu.Framework.Input
{
    public enum PlatformAction
    {
        Cut,
        Copy,
        Paste,
        SelectAll,
        Delete,
        Undo,
        Redo,
        Save,
        DocumentClose,
    }
}
