using NorlaRix.Common.Enums.Server.Packets;
using System;

namespace NorlaRix.Game.Online.Attributes;

/// <summary>
/// Attribute to define a SignalR Packet Function to handle
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class SignalRHandler : Attribute
{
    /// <summary>
    /// Signal R Packet Type is handling
    /// </summary>
    public PacketType SignalRPacketType { get; }

    /// <summary>
    /// Binds the method to one packet type; the attribute may only be placed on methods.
    /// </summary>
    public SignalRHandler(PacketType signalRPacketType)
    {
        SignalRPacketType = signalRPacketType;
    }
}
