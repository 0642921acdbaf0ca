#nullable enable
using NorlaRix.Game.UI.Elements.TextAreas;

namespace NorlaRix.Game.UI.Elements.FilePickers;

public interface IFilePicker
{
    /// <summary>
    /// Static, so the value is shared across all pickers rather than held by each
    /// instance.
    /// </summary>
    public static string LastDirectory { get; set; }
    public string CurrentDirectory { get; set; }
    public string[] Filters { get; set; }
    public NorlaRixUiTextBox FileSelectBar { get; set; }
    public void SelectFile();
    public void CloseWithoutSelect();
    public void ShowImagePreview(string url);
    public void Filter(string filter);
    public void CloseImagePreview();
    /// <summary>
    /// updateStacks controls whether the navigation history is updated along with the directory
    /// change.
    /// </summary>
    public void Search(string path, bool updateStacks = true);
}
