using System;
using System.Collections.Generic;
using NorlaRix.Common.Server.Users;
using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online;

/// <summary>
/// A player account as the online service describes it; ID is the account's string ID. Role
/// names and permission names are the values listed in RoleConstants and PermissionsConstants;
/// Roles or Permissions may be null when the user was built locally from a chat message.
/// </summary>
public class User
{
    [JsonProperty("id")] public string ID { get; set; }

    [JsonProperty("name")] public string Name { get; set; }

    [JsonProperty("email")] public string? Email { get; set; }

    [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }

    [JsonProperty("last_activity")] public DateTime LastActivity { get; set; }

    [JsonProperty("presence")] public UserOnlinePresence? Presence { get; set; }

    [JsonProperty("roles")] public List<string>? Roles { get; set; }

    [JsonProperty("permissions")] public List<string>? Permissions { get; set; }

    /// <summary>
    /// Rank of the account among staff; a user may only moderate users of lower authority.
    /// </summary>
    [JsonProperty("authority")] public int Authority { get; set; }
}
