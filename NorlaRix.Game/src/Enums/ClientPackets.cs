/*
 * Packet kinds a client sends, numbered implicitly from 0 in declaration order.
 */
namespace NorlaRix.Game.Enums;

public enum ClientPackets
{
    Ping,
    Login,
    Register,
    Logout,
    GetUser,
    UpdateStatus,
    SendMessage,
    GetMessage,
    SetFriend,
    GetRelationship
}
