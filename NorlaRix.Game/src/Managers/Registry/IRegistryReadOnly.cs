namespace NorlaRix.Game.Managers.Registry;

/// <summary>
/// Marks a registry value that the registry window shows but does not let the user change.
/// </summary>
public interface IRegistryReadOnly
{
}
