using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api;

/// <summary>
/// The body the online service sends with a refused request. Each key of Errors names what was
/// refused (for example "username_taken" or "captcha"); its values are the messages.
/// </summary>
public class ErrorResponse
{
    [JsonProperty("title")] public string? Title { get; set; }

    [JsonProperty("status")] public int Status { get; set; }

    [JsonProperty("errors")] public Dictionary<string, string[]> Errors { get; set; } = new();
}
