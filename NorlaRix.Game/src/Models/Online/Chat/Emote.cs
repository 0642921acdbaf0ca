using System;
using osu.Framework.Graphics;

namespace NorlaRix.Game.Models.Online.Chat;

/// <summary>
/// An emote or sticker as written in a chat message: "&lt;emote:source:name&gt;" or
/// "&lt;sticker:source:name&gt;", with an optional ":#RRGGBB" colour after the name. ToString gives
/// that token and MessageIntegrationsEngine.ParseEmote reads it back.
/// </summary>
public class Emote
{
    public string Name { get; set; }

    /// <summary>
    /// The key of the emote or sticker source the name belongs to.
    /// </summary>
    public string Source { get; set; }

    public Colour4 Colour { get; set; } = Colour4.White;

    public bool IsSticker { get; set; }

    /// <summary>
    /// White is the default colour and is left out of the token. Other colours are written as
    /// "#RRGGBB", or "#RRGGBBAA" when not opaque.
    /// </summary>
    public override string ToString()
    {
        var token = $"{(IsSticker ? "sticker" : "emote")}:{Source}:{Name}";

        if (Colour != Colour4.White)
            token += ":" + ToHex(Colour);

        return $"<{token}>";
    }

    private static string ToHex(Colour4 colour)
    {
        static string component(float value) => ((byte)Math.Round(Math.Clamp(value, 0, 1) * 255)).ToString("X2");

        var hex = "#" + component(colour.R) + component(colour.G) + component(colour.B);

        return colour.A < 1 ? hex + component(colour.A) : hex;
    }
}
