// A stand-in for osu!framework: facts about the build.
using System.Diagnostics;
using System.Reflection;

namespace osu.Framework.Development
{
    public static class DebugUtils
    {
        /// <summary>Whether the program's entry assembly was built without optimisations (a Debug build).</summary>
        public static bool IsDebugBuild { get; } = Assembly.GetEntryAssembly()?.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled ?? false;
    }
}
