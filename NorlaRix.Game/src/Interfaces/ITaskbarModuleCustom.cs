/*
 * A taskbar module that builds and returns its own button.
 */
namespace NorlaRix.Game.Interfaces;

public interface ITaskbarModuleCustom : ITaskbarModuleBase
{
    ITaskbarButton GetTaskbarButton();
}
