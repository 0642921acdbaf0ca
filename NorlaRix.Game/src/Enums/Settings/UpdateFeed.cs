/*
 * How eagerly updates are taken, from Latest to Disabled.
 */
namespace NorlaRix.Game.Enums.Settings;

public enum UpdateFeed
{
    Latest,
    Major,
    Mandatory,
    Disabled
}
