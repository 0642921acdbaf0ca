using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Platform;

namespace NorlaRix.Game;

/// <summary>
/// The game's version, the addresses it links to, and this machine's identifier. The online
/// addresses follow OnlineHttpConstants, so they move with NORLARIX_GATEWAY.
/// </summary>
public static class General
{
    /// <summary>
    /// Major.minor.build of the game assembly.
    /// </summary>
    public static string Version { get; } = typeof(General).Assembly.GetName().Version!.ToString(3);

    /// <summary>
    /// The online gateway, ending with a slash.
    /// </summary>
    public static string Gateway { get; } = OnlineHttpConstants.GatewayServer + "/";

    /// <summary>
    /// The game's website, ending with a slash; links under it are opened inside the game.
    /// </summary>
    public static string WebURL { get; } = $"{OnlineHttpConstants.Protocol}{OnlineHttpConstants.BaseServer}/";

    /// <summary>
    /// The file tree of the wiki repository, whose pages WikiManager reads.
    /// </summary>
    public static string WikiURL { get; } = $"{OnlineHttpConstants.WikiApiServer}/repos/NorlaRix/dd-wiki/git/trees/master";

    /// <summary>
    /// The raw files of the wiki repository, ending with a slash; a page's path follows it.
    /// </summary>
    public static string WikiRawURL { get; } = $"{OnlineHttpConstants.WikiRawServer}/NorlaRix/dd-wiki/master/";

    public static string HWID => FingerPrint.Value();
}
