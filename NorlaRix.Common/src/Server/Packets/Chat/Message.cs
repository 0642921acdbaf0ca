using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Packets.Chat;

/// <summary>
/// A chat message, as the server sends it and as the chat history lists it.
/// </summary>
public abstract class Message
{
    [JsonProperty("id")]
    public long ID { get; set; }

    [JsonProperty("user_id")]
    public string SenderID { get; set; }

    [JsonProperty("user_name")]
    public string SenderName { get; set; }

    [JsonProperty("created_at")]
    public DateTime DateTime { get; set; }

    [JsonProperty("content")]
    public string Content { get; set; }
}
