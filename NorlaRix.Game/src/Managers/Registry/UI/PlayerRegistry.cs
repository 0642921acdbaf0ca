/*
 * Registry folder of two player-side boolean options, both false by default.
 */
using NorlaRix.Common.Beatmaps.Enums;

namespace NorlaRix.Game.Managers.Registry.UI
{
    public class PlayerRegistry : IRegistryFolder
    {
        public bool LongNoteTickSounds { get; set; }
        public bool AdditionnalPlayerInformations { get; set; }
    }
}
