/*
 * A taskbar module that supplies its own icon as a stream.
 */
using System.IO;

namespace NorlaRix.Game.Interfaces;

public interface ITaskbarModule : ITaskbarModuleBase
{
    Stream GetTaskbarIcon();
}
