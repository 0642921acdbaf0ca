// A stand-in for osu!framework: the window the game runs in.
using System;

namespace osu.Framework.Platform
{
    public interface IWindow
    {
        string Title { get; set; }

        CursorState CursorState { get; set; }

        /// <summary>A file (its path) was dropped on the window.</summary>
        event Action<string> DragDrop;
    }
}
