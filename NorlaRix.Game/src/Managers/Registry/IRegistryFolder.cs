namespace NorlaRix.Game.Managers.Registry;

/// <summary>
/// Marks a registry value whose public properties are listed as a folder in the registry window.
/// </summary>
public interface IRegistryFolder
{
}
