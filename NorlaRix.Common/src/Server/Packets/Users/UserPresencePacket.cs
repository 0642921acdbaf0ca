using NorlaRix.Common.Enums.Server.Packets;
using NorlaRix.Common.Server.Users;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets.Users;

/// <summary>
/// A user's presence: sent by the client for the signed-in user, pushed by the server when a
/// user's presence changes.
/// </summary>
public class UserPresencePacket : IPacket
{
    public PacketType Type => PacketType.UserPresence;

    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("presence")]
    public UserOnlinePresence? Presence { get; set; }
}
