// A stand-in for the game's online server: JSON in and out with Newtonsoft.Json, written with its
// default settings as the game reads it, and the game's ErrorResponse for refusals.
using System.Security.Claims;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorlaRix.OnlineServer;

/// <summary>
/// The game's ErrorResponse: each key of Errors names what was refused.
/// </summary>
public class ErrorResponse
{
    [JsonProperty("title")] public string? Title { get; set; }

    [JsonProperty("status")] public int Status { get; set; }

    [JsonProperty("errors")] public Dictionary<string, string[]> Errors { get; set; } = new();
}

public static class Json
{
    /// <summary>
    /// For reading: strings that look like dates stay strings.
    /// </summary>
    public static readonly JsonSerializerSettings ReadSettings = new() { DateParseHandling = DateParseHandling.None };

    public static IResult Ok(object value, int status = 200)
        => Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

    public static IResult Error(int status, string key, string message)
        => Ok(new ErrorResponse { Title = message, Status = status, Errors = { [key] = [message] } }, status);

    /// <summary>
    /// The body as a JSON object, or null when it is not one.
    /// </summary>
    public static async Task<JObject?> Read(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        try
        {
            return JsonConvert.DeserializeObject<JObject>(await reader.ReadToEndAsync(), ReadSettings);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static async Task<byte[]> ReadBytes(HttpRequest request)
    {
        using var memory = new MemoryStream();
        await request.Body.CopyToAsync(memory);
        return memory.ToArray();
    }

    /// <summary>
    /// The id of the user whose access token came with the request, or null.
    /// </summary>
    public static string? Caller(HttpContext context) => context.User.FindFirstValue(ClaimTypes.NameIdentifier);
}
