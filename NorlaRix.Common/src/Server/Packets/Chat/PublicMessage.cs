using NorlaRix.Common.Enums.Server.Packets;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets.Chat;

/// <summary>
/// A message in a public channel.
/// </summary>
public class PublicMessage : Message, IPacket
{
    public PacketType Type => PacketType.PublicMessage;

    [JsonProperty("channel_id")]
    public int ChannelID { get; set; }
}
