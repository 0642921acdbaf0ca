/*
 * A taskbar button with an active flag that can be toggled or set.
 */
namespace NorlaRix.Game.Interfaces;

public interface ITaskbarButton
{
    bool Active { get; set; }
    void Toggle();
    void SetVisual(bool active);
    void SetActive(bool active);
}
