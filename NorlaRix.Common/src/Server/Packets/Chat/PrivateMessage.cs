using NorlaRix.Common.Enums.Server.Packets;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets.Chat;

/// <summary>
/// A direct message between two users.
/// </summary>
public class PrivateMessage : Message, IPacket
{
    public PacketType Type => PacketType.PrivateMessage;

    /// <summary>
    /// The id of the user the message was sent to.
    /// </summary>
    [JsonProperty("user")]
    public string User { get; set; }
}
