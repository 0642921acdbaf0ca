/*
 * Registry folder holding one bindable flag, CanSubmitScores, which starts as true.
 */
using osu.Framework.Bindables;
using osu.Framework.Configuration;

namespace NorlaRix.Game.Managers.Registry
{
    public class InternalRegistry : IRegistryFolder, IRegistryReadOnly
    {
        public Bindable<bool> CanSubmitScores { get; set; } = new Bindable<bool>(true);
    }
}
