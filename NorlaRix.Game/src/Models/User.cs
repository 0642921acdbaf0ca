/*
 * Holds a user's profile as read from JSON, each field mapped by its JSON property name, plus
 * values derived from those fields.
 */
using NorlaRix.Game.Enums;
using Newtonsoft.Json;

namespace NorlaRix.Game.Models;

public class User
{
    [JsonProperty("username")] public string Username;

    [JsonProperty("id")] public long ID = 0;

    [JsonProperty("avatar")] public string AvatarID;

    [JsonProperty("online")] public bool Online = false;

    [JsonProperty("status")] public UserStatus Status;

    [JsonProperty("activity")] public string Activity;

    [JsonProperty("details")] public string Details;

    [JsonProperty("rank")] public UserRank Rank;

    /// <summary>
    /// General.Gateway is joined directly to "a/{ID}/{AvatarID}", so any separator must already end
    /// Gateway.
    /// </summary>
    public string AvatarUrl => $"{General.Gateway}a/{ID}/{AvatarID}";

    /// <summary>
    /// IDs at or above 2000000000000000 count as bots; anything smaller, including the default 0,
    /// does not.
    /// </summary>
    public bool IsBot => ID >= 2000000000000000;

    public UserRelationship RelationShip { get; set; } = UserRelationship.Unknown;
}
