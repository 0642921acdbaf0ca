using Newtonsoft.Json;

namespace NorlaRix.Game.Online.Http;

/// <summary>
/// Wrapper class for an HTTP response made from the local server.
/// </summary>
/// <param name="statusCode">Status code to send.</param>
/// <param name="body">Object to serialize in the body.</param>
public class HttpResponse(int statusCode, object body)
{
    /// <summary>
    /// The status code of the response.
    /// </summary>
    public int StatusCode { get; } = statusCode;

    /// <summary>
    /// The body of the response.
    /// </summary>
    public string Body { get; } = JsonConvert.SerializeObject(body, Formatting.Indented);

    /// <summary>
    /// Wrapper class for an HTTP response made from the local server.
    /// </summary>
    /// <param name="statusCode">Status code to send.</param>
    /// <param name="body">Serialized body.</param>
    public HttpResponse(int statusCode, string body) : this(statusCode, (object)body)
    {
        // Replaces the serialized string with the raw one, so an already serialized body is sent
        // as is and not quoted again.
        Body = body;
    }
}
