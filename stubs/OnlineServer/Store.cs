// A stand-in for the game's online server: its whole state, in memory. Every read or change
// holds the lock on the Store. The records serialize to the JSON shapes of the game's DTOs
// (Models/Online/**: User, ScoreResponse, BeatmapSetResponse, BeatmapResponse, BeatmapAsset).
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Users;

namespace NorlaRix.OnlineServer;

/// <summary>
/// A role a user holds. The ids 0, 1, 3 and 4 are the ones the game labels (restricted, normal,
/// moderator, administrator); names and permissions are the game's RoleConstants and
/// PermissionsConstants.
/// </summary>
public record Role(int Id, string Name, int Authority, string Colour, string[] Permissions);

public class Store
{
    public const string DefaultUserName = "player";

    private static readonly string[] all_permissions = ["CONNECT", "VIEW", "MANAGE_BEATMAPS", "MODERATE_USERS", "MANAGE_MESSAGES", "MANAGE_USERS", "MANAGE_SERVERS"];

    public static readonly Role[] Roles =
    [
        new(0, "restricted", 0, "#631a1a", ["CONNECT"]),
        new(1, "default", 1, "#3c3c46", ["CONNECT", "VIEW"]),
        new(2, "banned", 0, "#000000", []),
        new(3, "moderator", 2, "#2f9e44", ["CONNECT", "VIEW", "MODERATE_USERS", "MANAGE_MESSAGES"]),
        new(4, "administrator", 3, "#c92a2a", all_permissions),
        new(5, "dev", 4, "#7048e8", all_permissions),
    ];

    public List<UserRecord> Users { get; } = [];
    public List<AuthCode> Codes { get; } = [];
    public List<Session> Sessions { get; } = [];
    public Dictionary<string, string> Captchas { get; } = [];
    public HashSet<(string Follower, string Followed)> Follows { get; } = [];
    public Dictionary<string, int> Connections { get; } = [];

    public List<ChannelRecord> Channels { get; } = [];
    public List<PublicMessage> PublicMessages { get; } = [];
    public List<PrivateMessage> PrivateMessages { get; } = [];

    public List<BeatmapSetRecord> Sets { get; } = [];
    public List<ScoreRecord> Scores { get; } = [];
    public JArray News { get; } = [];

    /// <summary>
    /// The newest version of each update feed ("latest", "major", "mandatory").
    /// </summary>
    public Dictionary<string, string> Versions { get; } = [];

    private long _lastSet, _lastBeatmap, _lastAsset, _lastScore, _lastMessage, _lastChannel;

    public long NextSetId() => ++_lastSet;
    public long NextBeatmapId() => ++_lastBeatmap;
    public long NextAssetId() => ++_lastAsset;
    public long NextScoreId() => ++_lastScore;
    public long NextMessageId() => ++_lastMessage;

    public Store()
    {
        AddUser(DefaultUserName, null, ["default"]);
        AddChannel("general");
    }

    public static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The name as the game's moderation commands write it (Extensions.SafeName).
    /// </summary>
    public static string SafeName(string name) => name.Trim().ToLowerInvariant().Replace(' ', '_');

    public UserRecord? User(string? id) => Users.Find(u => u.ID == id);

    public UserRecord? UserByName(string name) => Users.Find(u => SafeName(u.Name) == SafeName(name));

    public UserRecord AddUser(string name, string? email, List<string> roles)
    {
        var id = Guid.NewGuid().ToString();
        var user = new UserRecord
        {
            ID = id,
            Name = name,
            Email = email,
            CreatedAt = DateTime.UtcNow,
            LastActivity = DateTime.UtcNow,
            Presence = new UserOnlinePresence { UserId = id },
            Roles = roles
        };
        Users.Add(user);
        return user;
    }

    public ChannelRecord AddChannel(string name)
    {
        var channel = new ChannelRecord { ID = (int)++_lastChannel, Name = name };
        Channels.Add(channel);
        return channel;
    }

    /// <summary>
    /// The user whose session holds this unexpired access token; its last activity becomes now.
    /// </summary>
    public UserRecord? UserOfAccessToken(string token)
    {
        var session = Sessions.Find(s => s.AccessToken == token && s.AccessExpires > DateTime.UtcNow);
        var user = User(session?.UserId);
        if (user != null)
            user.LastActivity = DateTime.UtcNow;
        return user;
    }

    public PrivateMessage AddPrivateMessage(UserRecord sender, string targetId, string content)
    {
        var message = new PrivateMessage
        {
            ID = NextMessageId(),
            SenderID = sender.ID,
            SenderName = sender.Name,
            DateTime = DateTime.UtcNow,
            Content = content,
            User = targetId
        };
        PrivateMessages.Add(message);
        return message;
    }

    public SocialsRecord Socials(string userId, string? viewerId) => new()
    {
        FollowingCount = Follows.Count(f => f.Follower == userId),
        FollowedCount = Follows.Count(f => f.Followed == userId),
        IsFollowing = viewerId != null && Follows.Contains((viewerId, userId)),
        IsFollowed = viewerId != null && Follows.Contains((userId, viewerId))
    };
}

/// <summary>
/// The game's User. Email is only given to the user themself (see Public).
/// </summary>
public class UserRecord
{
    [JsonProperty("id")] public string ID { get; set; }

    [JsonProperty("name")] public string Name { get; set; }

    [JsonProperty("email")] public string? Email { get; set; }

    [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }

    [JsonProperty("last_activity")] public DateTime LastActivity { get; set; }

    /// <summary>
    /// The last presence the user sent through the hub; Offline while not connected.
    /// </summary>
    [JsonProperty("presence")] public UserOnlinePresence Presence { get; set; }

    [JsonProperty("roles")] public List<string> Roles { get; set; }

    [JsonProperty("permissions")] public List<string> Permissions => HeldRoles.SelectMany(r => r.Permissions).Distinct().ToList();

    [JsonProperty("authority")] public int Authority => HeldRoles.Select(r => r.Authority).DefaultIfEmpty(0).Max();

    [JsonIgnore] public IEnumerable<Role> HeldRoles => Store.Roles.Where(r => Roles.Contains(r.Name));

    public UserRecord Public()
    {
        var copy = (UserRecord)MemberwiseClone();
        copy.Email = null;
        return copy;
    }
}

/// <summary>
/// The game's UserManager.SocialsResponse.
/// </summary>
public class SocialsRecord
{
    [JsonProperty("following_count")] public long FollowingCount { get; init; }

    [JsonProperty("followed_count")] public long FollowedCount { get; init; }

    [JsonProperty("is_following")] public bool IsFollowing { get; init; }

    [JsonProperty("is_followed")] public bool IsFollowed { get; init; }
}

/// <summary>
/// An authorization code waiting for its token exchange.
/// </summary>
public class AuthCode
{
    public string Code { get; init; }
    public string UserId { get; init; }
    public string ClientId { get; init; }
    public string RedirectUri { get; init; }
    public string Challenge { get; init; }
    public DateTime Expires { get; init; }
}

/// <summary>
/// A signed-in session: its current token pair. A refresh replaces both tokens.
/// </summary>
public class Session
{
    public string UserId { get; init; }
    public string AccessToken { get; set; }
    public DateTime AccessExpires { get; set; }
    public string RefreshToken { get; set; }
    public DateTime RefreshExpires { get; set; }
}

public class ChannelRecord
{
    [JsonProperty("id")] public int ID { get; init; }

    [JsonProperty("name")] public string Name { get; init; }
}

/// <summary>
/// The game's BeatmapSetResponse. Creator, UpdatedAt and Assets are only used by the server.
/// </summary>
public class BeatmapSetRecord
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("user_id")] public string UserID { get; set; }

    [JsonProperty("title")] public string Title { get; set; }

    [JsonProperty("artist")] public string Artist { get; set; }

    [JsonProperty("background_asset_id")] public long? BackgroundAssetID { get; set; }

    [JsonProperty("thumbnail_asset_id")] public long? ThumbnailAssetID { get; set; }

    [JsonProperty("beatmaps")] public List<BeatmapRecord> Beatmaps { get; set; } = [];

    [JsonIgnore] public string Creator { get; set; }

    [JsonIgnore] public DateTime UpdatedAt { get; set; }

    [JsonIgnore] public List<AssetRecord> Assets { get; set; } = [];
}

/// <summary>
/// The game's BeatmapResponse, read from one *.map.json of a set. FilePath and MD5 name that file.
/// </summary>
public class BeatmapRecord
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("beatmapset_id")] public long BeatmapSetID { get; set; }

    [JsonProperty("difficulty_name")] public string DifficultyName { get; set; }

    [JsonProperty("difficulty_rating")] public double DifficultyRating { get; set; }

    [JsonProperty("sensitivity")] public float Sensitivity { get; set; }

    [JsonProperty("health")] public float Health { get; set; }

    [JsonProperty("length")] public double Length { get; set; }

    [JsonProperty("count_short")] public int CountShort { get; set; }

    [JsonProperty("count_long")] public int CountLong { get; set; }

    [JsonIgnore] public string FilePath { get; set; }

    [JsonIgnore] public string MD5 { get; set; }
}

/// <summary>
/// The game's BeatmapAsset: one file of a set, with its content.
/// </summary>
public class AssetRecord
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("file_path")] public string FilePath { get; set; }

    [JsonProperty("file_md5")] public string FileMD5 { get; set; }

    [JsonIgnore] public byte[] Content { get; set; }
}

/// <summary>
/// The game's ScoreResponse, with the replay file sent along with the play.
/// </summary>
public class ScoreRecord
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("beatmap_id")] public long BeatmapID { get; set; }

    [JsonProperty("user_id")] public string UserID { get; set; }

    [JsonProperty("user_name")] public string UserName { get; set; }

    [JsonProperty("score")] public long ScoreValue { get; set; }

    [JsonProperty("accuracy")] public float Accuracy { get; set; }

    [JsonProperty("max_combo")] public int MaxCombo { get; set; }

    [JsonProperty("full_combo")] public bool FullCombo { get; set; }

    [JsonProperty("mods")] public int Mods { get; set; }

    [JsonProperty("count_flawless")] public int CountFlawless { get; set; }

    [JsonProperty("count_perfect")] public int CountPerfect { get; set; }

    [JsonProperty("count_great")] public int CountGreat { get; set; }

    [JsonProperty("count_fair")] public int CountFair { get; set; }

    [JsonProperty("count_poor")] public int CountPoor { get; set; }

    [JsonProperty("count_miss")] public int CountMiss { get; set; }

    /// <summary>
    /// 0 quitted, 1 failed, 2 completed (the game ranks only 2).
    /// </summary>
    [JsonProperty("status")] public int Status { get; set; }

    [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }

    [JsonIgnore] public byte[]? Replay { get; set; }
}
