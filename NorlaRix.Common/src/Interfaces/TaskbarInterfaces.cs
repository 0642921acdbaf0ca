/*
 * Declares contracts for taskbar entries: a module can be shown or hidden and holds an optional
 * button. A module either supplies an icon stream or builds its own button.
 */
namespace NorlaRix.Common.Interfaces;

public interface ITaskbarButton
{
    public bool Active { get; set; }

    public void Toggle();
    public void SetVisual(bool active);
    public void SetActive(bool active);
}
public interface ITaskbarModuleBase
{
    public ITaskbarButton? TaskbarButton { get; set; }

    public void Show();
    public void Hide();
}
public interface ITaskbarModule : ITaskbarModuleBase
{
    public Stream GetTaskbarIcon();
}
public interface ITaskbarModuleCustom : ITaskbarModuleBase
{
    public ITaskbarButton GetTaskbarButton();
}
