using NorlaRix.Common.Enums.Server.Packets;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets.System;

/// <summary>
/// A notice from the server, shown to the user as a notification.
/// </summary>
public class ServerNotificationPacket : IPacket
{
    public PacketType Type => PacketType.ServerNotification;

    /// <summary>
    /// Hex colour of the notification, e.g. "#ff3d3d"; the game's own colour is used when it is
    /// missing or invalid.
    /// </summary>
    [JsonProperty("colour")]
    public string? Colour { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}
