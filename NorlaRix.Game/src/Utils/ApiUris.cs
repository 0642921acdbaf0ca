using NorlaRix.Game.Constants.Online;

namespace NorlaRix.Game.Utils;

/// <summary>
/// The addresses of the online service's REST API, all under "{gateway}/api". Path segments in
/// braces are the ID given: a user's is the string ID of the account, the others are numbers.
/// </summary>
public static class ApiUris
{
    private static string Api => OnlineHttpConstants.GatewayServer + "/api";

    // Users

    /// <summary>
    /// GET: the user (User). "search" gives GET /api/users/search?query=…&amp;limit=…&amp;friends=0|1&amp;order_by=…&amp;order_direction=…
    /// (List&lt;User&gt;).
    /// </summary>
    public static string User(string id) => $"{Api}/users/{id}";

    public static string User(long id) => $"{Api}/users/{id}";

    /// <summary>
    /// POST JSON {resolver_id, resolver_code, email, username, password}: creates an account; a
    /// refusal answers an ErrorResponse.
    /// </summary>
    public static string Register => $"{Api}/users";

    /// <summary>
    /// GET: a captcha image, whose id is in the X-Resolver response header.
    /// </summary>
    public static string Captcha => $"{Api}/captcha";

    /// <summary>
    /// GET: the user's avatar image.
    /// </summary>
    public static string UserAvatar(string id) => $"{Api}/users/{id}/avatar";

    /// <summary>
    /// GET: the user's profile banner image.
    /// </summary>
    public static string UserBanner(string id) => $"{Api}/users/{id}/banner";

    /// <summary>
    /// GET: the user's roles (UserRole[]).
    /// </summary>
    public static string UserRoles(string id) => $"{Api}/users/{id}/roles";

    /// <summary>
    /// GET: the user's latest scores (ScoreResponse[]).
    /// </summary>
    public static string UserRecentScores(string id) => $"{Api}/users/{id}/scores/recent";

    /// <summary>
    /// GET: follow counts and whether the signed-in user and this user follow each other
    /// (SocialsResponse).
    /// </summary>
    public static string UserSocials(string id) => $"{Api}/users/{id}/socials";

    /// <summary>
    /// PUT JSON {follow}: follows or unfollows the user; answers a SocialsResponse.
    /// </summary>
    public static string UserRelationship(string id) => $"{Api}/users/{id}/relationship";

    // Chat

    /// <summary>
    /// GET: the public channels, each {id, name}.
    /// </summary>
    public static string ChatChannels => $"{Api}/chat/channels";

    /// <summary>
    /// GET: the messages of a public channel.
    /// </summary>
    public static string ChatHistory(int channelId) => $"{Api}/chat/channels/{channelId}/messages";

    /// <summary>
    /// GET: the direct messages exchanged with the user.
    /// </summary>
    public static string DirectMessageHistory(string userId) => $"{Api}/chat/direct/{userId}/messages";

    /// <summary>
    /// POST JSON {content}: sends a direct message to the user.
    /// </summary>
    public static string PushMessageToDirect(string userId) => $"{Api}/chat/direct/{userId}/messages";

    // Beatmaps

    /// <summary>
    /// GET ?query=…&amp;sort=…&amp;desc=true|false&amp;page=…&amp;limit=…: matching sets (BeatmapSetResponse[]).
    /// </summary>
    public static string BeatmapSearch => $"{Api}/beatmapsets/search";

    /// <summary>
    /// GET: the set (BeatmapSetResponse).
    /// </summary>
    public static string BeatmapSet(long id) => $"{Api}/beatmapsets/{id}";

    /// <summary>
    /// GET: the files of the set (BeatmapAsset[]).
    /// </summary>
    public static string BeatmapSetAssets(long setId) => $"{Api}/beatmapsets/{setId}/assets";

    /// <summary>
    /// GET: the whole set as a .ddz archive.
    /// </summary>
    public static string DownloadBeatmap(long setId) => $"{Api}/beatmapsets/{setId}/download";

    /// <summary>
    /// POST ?id={setId}, body the .ddz archive: publishes or updates a set; a refusal answers an
    /// ErrorResponse.
    /// </summary>
    public static string BeatmapSubmit => $"{Api}/beatmapsets";

    /// <summary>
    /// GET: the content of one set file.
    /// </summary>
    public static string GetBeatmapAsset(long assetId) => $"{Api}/assets/{assetId}";

    /// <summary>
    /// GET: the difficulty (BeatmapResponse).
    /// </summary>
    public static string Beatmap(long id) => $"{Api}/beatmaps/{id}";

    /// <summary>
    /// GET: the difficulty's leaderboard (ScoreResponse[]).
    /// </summary>
    public static string BeatmapScores(long beatmapId) => $"{Api}/beatmaps/{beatmapId}/scores";

    // Scores and news

    /// <summary>
    /// GET: the score's replay file.
    /// </summary>
    public static string DownloadScore(long scoreId) => $"{Api}/scores/{scoreId}/download";

    /// <summary>
    /// GET: the announcements shown on the main menu.
    /// </summary>
    public static string News => $"{Api}/news";
}
