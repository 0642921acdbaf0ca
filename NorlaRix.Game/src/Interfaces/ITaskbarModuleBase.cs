/*
 * The base taskbar module, which holds its button and can be shown or hidden.
 */
namespace NorlaRix.Game.Interfaces;

public interface ITaskbarModuleBase
{
    ITaskbarButton TaskbarButton { get; set; }

    void Show();
    void Hide();
}
