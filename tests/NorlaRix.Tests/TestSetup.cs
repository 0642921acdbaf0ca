using System.Runtime.CompilerServices;

// Game tests change the current directory, HOME and files beside the program: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaRix.Tests;

internal static class TestSetup
{
    /// <summary>The port of the online server stand-in that the online tests start.</summary>
    public const int SERVER_PORT = 5199;

    /// <summary>
    /// Before any test, the game's online addresses point at this machine, so no test reaches the
    /// named hosts; where no server stand-in runs, they are simply unreachable.
    /// </summary>
    [ModuleInitializer]
    internal static void PointTheGameAtThisMachine() =>
        Environment.SetEnvironmentVariable("NORLARIX_GATEWAY", $"http://127.0.0.1:{SERVER_PORT}");
}
