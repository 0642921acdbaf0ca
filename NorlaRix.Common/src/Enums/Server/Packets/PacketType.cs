/*
 * Lists the five packet kinds, from Ping at 0 to ServerNotification at 4.
 */
namespace NorlaRix.Common.Enums.Server.Packets;

public enum PacketType
{
    Ping,
    UserPresence,
    PublicMessage,
    PrivateMessage,
    ServerNotification
}
