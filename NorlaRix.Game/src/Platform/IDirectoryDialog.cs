/*
 * Contract for a platform directory picker whose dialog runs asynchronously and returns a bool.
 */
namespace NorlaRix.Game.Platform;

public interface IDirectoryDialog
{
    string? InitialDirectory { get; set; }
    string? DirectoryPath { get; set; }
    Task<bool> ShowDialog();
}
