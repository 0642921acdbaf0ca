// The connection to the gateway's hub.
//
// Hub address: {OnlineHttpConstants.GatewayServer}/hub. The client authenticates with the access
// token of AuthManager (SignalR's access token provider: the "Authorization: Bearer" header, or
// the "access_token" query parameter on WebSockets).
//
// Both directions use one hub method, "Packet", with two arguments:
//     (int type, string json)
// type is the number of the packet's PacketType (Ping = 0, UserPresence = 1, PublicMessage = 2,
// PrivateMessage = 3, ServerNotification = 4); json is the packet serialized by Newtonsoft.Json
// with its default settings: the names of the packets' [JsonProperty] attributes, enums as numbers
// (IPacket.Type itself is not in the JSON).
// - Client to server: SendPacket, e.g. UserPresence (the signed-in user's presence),
//   PublicMessage, PrivateMessage.
// - Server to client: each packet is deserialized into the parameter type of the SignalRHandlers
//   method whose [SignalRHandler] names its type, and that method is called. A type with no
//   handler (Ping) is ignored.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using NorlaRix.Common.Enums.Server.Packets;
using NorlaRix.Common.Server.Packets;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Online.Attributes;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Logging;

namespace NorlaRix.Game.Online.SignalR;

public class SignalRClient : IDependencyInjectionCandidate
{
    /// <summary>
    /// The handler method of each packet type, found once from the [SignalRHandler] attributes.
    /// </summary>
    private static readonly Dictionary<PacketType, MethodInfo> HandlerMethods = typeof(SignalRHandlers)
        .GetMethods(BindingFlags.Instance | BindingFlags.Public)
        .Where(m => m.GetCustomAttribute<SignalRHandler>() != null)
        .ToDictionary(m => m.GetCustomAttribute<SignalRHandler>()!.SignalRPacketType);

    private HubConnection? _connection;

    private readonly SignalRHandlers _handlers = new();

    [Resolved]
    private AuthManager AuthManager { get; set; } = null!;

    /// <summary>
    /// Raised when the connection is lost and being re-established.
    /// </summary>
    public event Action? Reconnecting;

    /// <summary>
    /// Raised when a lost connection is back.
    /// </summary>
    public event Action? Reconnected;

    /// <summary>
    /// Raised when the connection ends for good (not after StopAsync).
    /// </summary>
    public event Action? Closed;

    public bool Connected => _connection?.State == HubConnectionState.Connected;

    [BackgroundDependencyLoader]
    private void Load(DependencyContainer dependencies)
    {
        dependencies.Inject(_handlers);
    }

    /// <summary>
    /// Opens the connection to the hub.
    /// </summary>
    /// <returns>Whether it is connected.</returns>
    public async Task<bool> ConnectAsync()
    {
        await StopAsync();

        var connection = new HubConnectionBuilder()
                         .WithUrl($"{OnlineHttpConstants.GatewayServer}/hub", options => options.AccessTokenProvider = async () => await AuthManager.AcquireAccessToken())
                         .WithAutomaticReconnect()
                         .Build();

        connection.On<int, string>("Packet", Receive);
        connection.Reconnecting += _ =>
        {
            Reconnecting?.Invoke();
            return Task.CompletedTask;
        };
        connection.Reconnected += _ =>
        {
            Reconnected?.Invoke();
            return Task.CompletedTask;
        };
        connection.Closed += _ =>
        {
            // A connection replaced or stopped on purpose is no longer _connection.
            if (_connection == connection)
                Closed?.Invoke();
            return Task.CompletedTask;
        };

        _connection = connection;
        try
        {
            await connection.StartAsync();
            return true;
        }
        catch (Exception e)
        {
            Logger.Log($"Could not connect to the hub: {e.Message}", LoggingTarget.Network, LogLevel.Important);
            _connection = null;
            await connection.DisposeAsync();
            return false;
        }
    }

    /// <summary>
    /// Closes the connection, if any.
    /// </summary>
    public async Task StopAsync()
    {
        var connection = _connection;
        if (connection == null)
            return;
        _connection = null;
        await connection.DisposeAsync();
    }

    /// <summary>
    /// Sends a packet to the hub. Nothing is sent while not connected.
    /// </summary>
    public async Task SendPacket(IPacket packet)
    {
        if (!Connected)
            return;
        await _connection!.SendAsync("Packet", (int)packet.Type, JsonConvert.SerializeObject(packet));
    }

    private void Receive(int type, string json)
    {
        if (!HandlerMethods.TryGetValue((PacketType)type, out var method))
            return;

        object? packet = JsonConvert.DeserializeObject(json, method.GetParameters()[0].ParameterType);
        method.Invoke(_handlers, [packet]);
    }
}
