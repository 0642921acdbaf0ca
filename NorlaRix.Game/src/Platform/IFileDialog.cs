/*
 * Contract for a platform file picker with a start directory, filters, a type and a file path.
 */
namespace NorlaRix.Game.Platform;

public interface IFileDialog
{
    string? InitialDirectory { get; set; }
    string[] Filters { get; set; }
    string Type { get; set; }
    string FilePath { get; set; }

    Task<bool> ShowDialog();
}
