using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Textures;
using osu.Framework.Threading;

namespace NorlaRix.Game.Online;

/// <summary>
/// One HTTP request to the online services. It is sent once; the body of its response is read
/// whole when it arrives, so the Get* readers can be called any number of times afterwards.
/// When the server cannot be reached or the request times out, Response stays null.
/// </summary>
public class DeltaWebRequest
{
    /// <summary>
    /// One client for every request; each request bounds its own time with Timeout. It names the
    /// game in its User-Agent, which the wiki's API requires.
    /// </summary>
    private static readonly HttpClient Client = new()
    {
        Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        DefaultRequestHeaders = { { "User-Agent", $"NorlaRix/{General.Version}" } }
    };

    private bool _performed;

    /// <summary>
    /// The message to send. Headers and content may be changed until the request is performed.
    /// </summary>
    public HttpRequestMessage Request { get; }

    /// <summary>
    /// The response, once performed; null before that and when no response came.
    /// </summary>
    public HttpResponseMessage? Response { get; private set; }

    /// <summary>
    /// Time in milliseconds before the request is abandoned.
    /// </summary>
    public int Timeout { get; set; } = 100_000;

    /// <param name="method">HTTP method.</param>
    /// <param name="url">Absolute address.</param>
    /// <param name="parameters">Query parameters appended to the address, escaped.</param>
    public DeltaWebRequest(HttpMethod method, string url, Dictionary<string, string>? parameters = null)
    {
        if (parameters is { Count: > 0 })
            url += (url.Contains('?') ? "&" : "?") + string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? string.Empty)}"));

        Request = new HttpRequestMessage(method, url);
    }

    /// <summary>
    /// Sends the request and waits for the whole response. A second call does not send again.
    /// </summary>
    /// <returns>The response, or null when none came.</returns>
    public async Task<HttpResponseMessage?> AsyncPerform()
    {
        if (_performed)
            return Response;
        _performed = true;

        using var cancellation = new CancellationTokenSource(Timeout);
        try
        {
            // The default completion option reads the whole body before returning.
            Response = await Client.SendAsync(Request, cancellation.Token);
        }
        catch (HttpRequestException)
        {
            // Unreachable host, refused connection or broken transfer: no response.
        }
        catch (OperationCanceledException)
        {
            // Timed out: no response.
        }

        return Response;
    }

    /// <summary>
    /// Performs the request in the background, then runs the action on the given scheduler,
    /// whether a response came or not.
    /// </summary>
    public void PerformDelegate(Action action, Scheduler scheduler)
    {
        AsyncPerform().ContinueWith(_ => scheduler.Add(action));
    }

    /// <summary>
    /// Sets the body to the object serialized as JSON.
    /// </summary>
    public void WriteJson(object content)
    {
        Request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Sets a request header, replacing any value it had.
    /// </summary>
    public void SetHeader(string name, string value)
    {
        Request.Headers.Remove(name);
        Request.Headers.TryAddWithoutValidation(name, value);
    }

    /// <summary>
    /// The first value of a response header (or content header), or null.
    /// </summary>
    public string? GetHeader(string name)
    {
        if (Response == null)
            return null;
        if (Response.Headers.TryGetValues(name, out var values) || Response.Content.Headers.TryGetValues(name, out values))
            return values.FirstOrDefault();
        return null;
    }

    /// <summary>
    /// The body as text, or null without a response. The request must have been performed.
    /// </summary>
    public string? GetString() => Response?.Content.ReadAsStringAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Performs the request if it was not yet, then gives the body as text, or null without a
    /// response.
    /// </summary>
    public async Task<string?> GetStringAsync()
    {
        await AsyncPerform();
        return Response == null ? null : await Response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// The body as a stream, or null without a response. The request must have been performed.
    /// </summary>
    public Stream? GetStream() => Response?.Content.ReadAsStream();

    /// <summary>
    /// Performs the request if it was not yet, then reads the body as JSON.
    /// </summary>
    /// <param name="readOnError">When false, a response whose status is not a success gives
    /// default instead of being read.</param>
    /// <returns>The object, or default without a response.</returns>
    public async Task<T?> GetJson<T>(bool readOnError = true)
    {
        await AsyncPerform();
        if (Response == null || (!readOnError && !Response.IsSuccessStatusCode))
            return default;
        return JsonConvert.DeserializeObject<T>(await Response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The body read as an image. The request must have been performed.
    /// </summary>
    public Texture GetTexture(IRenderer renderer) => Texture.FromStream(renderer, GetStream());

    /// <summary>
    /// Performs a request with no body and gives its response as text, or null without a
    /// response.
    /// </summary>
    public static Task<string?> QuickRequest(HttpMethod method, string url) => new DeltaWebRequest(method, url).GetStringAsync();
}
