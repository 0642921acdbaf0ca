/*
 * Every packet reports its PacketType, and JsonIgnore leaves that value out of its JSON.
 */
using NorlaRix.Common.Enums.Server.Packets;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets;

public interface IPacket
{
    [JsonIgnore]
    PacketType Type { get; }
}
