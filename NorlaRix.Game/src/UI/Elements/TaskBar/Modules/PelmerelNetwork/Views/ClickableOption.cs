/*
 * Selectable option with a nullable channel ID, a title and an active flag, plus two methods for
 * changing that state.
 */
namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;

public interface ClickableOption
{
    public long? ChannelId { get; set; }
    public bool Active { get; set; }
    public string Title { get; set; }

    public void SetActive(bool active);
    public void PerformActive();
}
