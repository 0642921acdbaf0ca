/*
 * Packet kinds a server sends, numbered from 0 in declaration order.
 */
namespace NorlaRix.Game.Enums;

public enum ServerPackets
{
    Login,
    Logout,
    ServerAlert,
    UserProfile,
    Channels,
    HistoryMessages,
    Message,
    OnlineUsers,
    Relationship
}
