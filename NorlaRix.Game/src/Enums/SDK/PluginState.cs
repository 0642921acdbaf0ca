/*
 * Plugin load states, with Disabled as the default value 0.
 */
namespace NorlaRix.Game.Enums.SDK;

public enum PluginState
{
    Disabled,
    Enabled,
    Rejected
}
