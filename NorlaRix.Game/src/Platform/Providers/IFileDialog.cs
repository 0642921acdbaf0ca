/*
 * A platform file picker configured with a starting directory, filters and a type. The chosen file
 * is read back through the read-only FilePath after ShowDialog's bool task completes.
 */
using System.Threading.Tasks;

namespace NorlaRix.Game.Platform.Providers;

public interface IFileDialog
{
    string InitialDirectory { get; set; }
    string[] Filters { get; set; }
    string Type { get; set; }
    string FilePath { get; }
    Task<bool> ShowDialog();
}
