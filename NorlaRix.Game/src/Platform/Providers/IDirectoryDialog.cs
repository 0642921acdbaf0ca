/*
 * A platform directory picker that sets a starting directory, returns the chosen path and reports
 * through a bool task.
 */
using System.Threading.Tasks;

namespace NorlaRix.Game.Platform.Providers;

public interface IDirectoryDialog
{
    string InitialDirectory { get; set; }
    string DirectoryPath { get; set; }
    Task<bool> ShowDialog();
}
