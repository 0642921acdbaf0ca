/*
 * Builds the online service hosts once, when the class is first used, from the protocol, an
 * optional sub-protocol part and the base server. It also holds the fixed local port and host.
 */
namespace NorlaRix.Game.Constants.Online;

public static class OnlineHttpConstants
{
    private static string SubProtocol { get; } = string.Empty;
    public static string Realm { get; } = "master";

    public static string Protocol { get; } = "https://";

    public static string BaseServer { get; } = "rhythm-online.example";

    /// <summary>
    /// If the NORLARIX_GATEWAY environment variable is set, its value replaces this host and each
    /// of the other four service hosts, all with that same value. The variable is read only at type
    /// initialisation, so changing it later has no effect.
    /// </summary>
    public static string GatewayServer { get; } = Environment.GetEnvironmentVariable("NORLARIX_GATEWAY") ?? $"{Protocol}online{SubProtocol}.{BaseServer}";
    public static string StorageServer { get; } = Environment.GetEnvironmentVariable("NORLARIX_GATEWAY") ?? $"{Protocol}storage{SubProtocol}.{BaseServer}";
    public static string AuthServer { get; } = Environment.GetEnvironmentVariable("NORLARIX_GATEWAY") ?? $"{Protocol}auth{SubProtocol}.{BaseServer}";

    /// <summary>
    /// The wiki's hosts: the code-hosting API that lists its files, and the one serving them raw.
    /// </summary>
    public static string WikiApiServer { get; } = Environment.GetEnvironmentVariable("NORLARIX_GATEWAY") ?? "https://api.github.com";
    public static string WikiRawServer { get; } = Environment.GetEnvironmentVariable("NORLARIX_GATEWAY") ?? "https://raw.githubusercontent.com";

    public static ushort LocalPort { get; } = 34588;
    /// <summary>
    /// Built from LocalPort when the class initialises, with plain http.
    /// </summary>
    public static string LocalServerHost { get; } = $"http://localhost:{LocalPort}";
}
