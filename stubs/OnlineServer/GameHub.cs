// A stand-in for the game's online server: the hub at /hub (the protocol is described at the top
// of the game's SignalRClient). One method, "Packet"(int type, string json), both ways; json is a
// NorlaRix.Common.Server packet serialized by Newtonsoft.Json. The server fills in the sender and
// relays: a UserPresence to everyone (and keeps it as the user's presence), a PublicMessage to
// everyone, a PrivateMessage to its target and its sender. When a user's last connection closes,
// everyone gets their Offline presence.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using NorlaRix.Common.Enums.Server.Packets;
using NorlaRix.Common.Server.Packets;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Packets.Users;
using NorlaRix.Common.Server.Users;

namespace NorlaRix.OnlineServer;

[Authorize]
public class GameHub(Store store) : Hub
{
    public static Task Send(IClientProxy clients, IPacket packet)
        => clients.SendAsync("Packet", (int)packet.Type, JsonConvert.SerializeObject(packet));

    public override Task OnConnectedAsync()
    {
        var id = Context.UserIdentifier!;
        lock (store)
        {
            // Without CONNECT (banned) a user may not stay connected.
            if (!store.User(id)!.Permissions.Contains("CONNECT"))
            {
                Context.Abort();
                return Task.CompletedTask;
            }

            store.Connections[id] = store.Connections.GetValueOrDefault(id) + 1;
        }

        return base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var id = Context.UserIdentifier!;
        UserPresencePacket? offline = null;
        lock (store)
        {
            if (store.Connections.TryGetValue(id, out var count) && count <= 1)
            {
                store.Connections.Remove(id);
                var user = store.User(id)!;
                user.Presence = new UserOnlinePresence { UserId = id };
                offline = new UserPresencePacket { UserId = id, Presence = user.Presence };
            }
            else if (count > 1)
                store.Connections[id] = count - 1;
        }

        if (offline != null)
            await Send(Clients.All, offline);
        await base.OnDisconnectedAsync(exception);
    }

    public async Task Packet(int type, string json)
    {
        var id = Context.UserIdentifier!;
        switch ((PacketType)type)
        {
            case PacketType.UserPresence:
                var presence = JsonConvert.DeserializeObject<UserPresencePacket>(json)?.Presence;
                if (presence == null)
                    return;

                presence.UserId = id;
                lock (store)
                    store.User(id)!.Presence = presence;
                await Send(Clients.All, new UserPresencePacket { UserId = id, Presence = presence });
                break;

            case PacketType.PublicMessage:
                var message = JsonConvert.DeserializeObject<PublicMessage>(json);
                if (message == null || string.IsNullOrWhiteSpace(message.Content))
                    return;

                lock (store)
                {
                    if (store.Channels.All(c => c.ID != message.ChannelID))
                        return;

                    var sender = store.User(id)!;
                    message.ID = store.NextMessageId();
                    message.SenderID = id;
                    message.SenderName = sender.Name;
                    message.DateTime = DateTime.UtcNow;
                    store.PublicMessages.Add(message);
                }

                await Send(Clients.All, message);
                break;

            case PacketType.PrivateMessage:
                var sent = JsonConvert.DeserializeObject<PrivateMessage>(json);
                if (sent == null || string.IsNullOrWhiteSpace(sent.Content))
                    return;

                PrivateMessage stored;
                lock (store)
                {
                    if (store.User(sent.User) == null)
                        return;
                    stored = store.AddPrivateMessage(store.User(id)!, sent.User, sent.Content);
                }

                await Send(Clients.Users(id, sent.User), stored);
                break;
        }
    }
}
