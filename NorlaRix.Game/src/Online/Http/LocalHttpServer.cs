/*
 * Runs an HttpListener on a fixed local endpoint that receives authorization redirects carrying a
 * code. Callers register an AuthRequest keyed by issuer, then Start launches a long-running accept
 * loop that hands each connection to HandleRequest. HandleRequest uses reflection to find a public
 * method whose route attribute matches, invokes it and writes its JSON reply. The callback route
 * matches the issuer in the query string to a pending request, stores the code, runs the request's
 * callback and removes the request on success.
 */
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Online.Attributes;
using NorlaRix.Game.Online.Auth;
using NorlaRix.Game.Utils;
using osu.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NorlaRix.Game.Online.Http;

/// <summary>
/// Local HTTP Server to request access tokens
/// </summary>
public class LocalHttpServer : IDisposable
{
    /// <summary>
    /// HTTP Server Task
    /// </summary>
    public Task ServerTask { get; private set; }

    /// <summary>
    /// Endpoint to use.
    /// </summary>
    public string Endpoint { get; } = OnlineHttpConstants.LocalServerHost + "/";

    /// <summary>
    /// Current requests.
    /// </summary>
    private Dictionary<string, AuthRequest> Requests { get; } = [];

    /// <summary>
    /// These are shared by Start, Stop and Dispose; cancelling _cts alone does not end the accept
    /// loop, which waits in GetContextAsync until the listener itself is stopped.
    /// </summary>
    private readonly HttpListener _listener;
    private readonly CancellationTokenSource _cts;

    public LocalHttpServer()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add(this.Endpoint);
        _cts = new();
    }

    /// <summary>
    /// Start the HTTP Listener
    /// </summary>
    public void Start()
    {
        ServerTask = TaskUtils.LongRun(() => StartServer(_cts.Token));
    }

    /// <summary>
    /// Stop the HTTP Listener
    /// </summary>
    public void Stop()
    {
        _cts.Cancel();
        if (_listener.IsListening)
            _listener.Stop();
    }

    /// <summary>
    /// Add a request to the server.
    /// </summary>
    /// <param name="request">The auth request to add.</param>
    public void AddRequest(AuthRequest request)
    {
        // Keyed by issuer, so registering a second request for the same issuer replaces the first;
        // the callback route looks requests up by this same key.
        this.Requests[request.Issuer] = request;
    }

    /// <summary>
    /// Remove a request from the server
    /// </summary>
    /// <param name="request">The request to remove.</param>
    /// <returns>Whether the request could be removed.</returns>
    public bool RemoveRequest(AuthRequest request)
    {
        return this.Requests.Remove(request.Issuer);
    }

    private async Task StartServer(CancellationToken token)
    {
        try
        {
            _listener.Start();
            Logger.Log("[HTTP Server] Running on " + this.Endpoint, LoggingTarget.Network, osu.Framework.Logging.LogLevel.Verbose, true);

            // Each context goes to its own task without being awaited, so a slow handler does not
            // hold up the next connection; stopping the listener makes GetContextAsync throw
            // HttpListenerException, which the filtered catch swallows once the token is
            // cancelled.
            while (!token.IsCancellationRequested)
            {
                var context = await _listener.GetContextAsync();
                Task.Run(() => HandleRequest(context), token);
            }
        }
        catch (HttpListenerException) when (token.IsCancellationRequested)
        {
            // ignored
        }
        catch (Exception ex)
        {
            Logger.Log("[HTTP Server] Error: " + ex.Message, LoggingTarget.Network, osu.Framework.Logging.LogLevel.Verbose, true);
        }
    }

    private async void HandleRequest(HttpListenerContext context)
    {
        var request = context.Request;

        // normal route
        var handler = typeof(LocalHttpServer).GetMethods()
                                                    .Select(m => new
                                                    {
                                                        method = m,
                                                        attr = m.GetCustomAttributes<HttpRouteAttribute>()
                                                                                      .FirstOrDefault()
                                                    })
                                                    .FirstOrDefault(v => v.attr != null &&
                                                                    v.attr.Path == request.Url!.AbsolutePath &&
                                                                    v.attr.Method == request.HttpMethod)
                                                    ?.method;

        string responseString;
        int ResStatusCode;

        // Routes match on the URL's AbsolutePath, which excludes the query string, and on the HTTP
        // method; for example GET /callback?code=x&iss=y selects HandleAuthCallbackRoute, while
        // POST /callback falls through to 404.
        if (handler != null)
        {
            try
            {
                // Each route method must take the context as its single argument and return
                // HttpResponse, since the result is cast without a check.
                HttpResponse response = (HttpResponse)handler.Invoke(this, [context]);
                responseString = response.Body;
                ResStatusCode = response.StatusCode;
            }
            catch (Exception e)
            {
                responseString = "{\"error\": \"" + e.Message + "\"}";
                Logger.Error(e, "Handling HTTP request", LoggingTarget.Network);
                ResStatusCode = 500;
            }
        }
        else
        {
            responseString = "{\"error\": \"404 Not Found\"}";
            ResStatusCode = 404;
        }

        context.Response.StatusCode = ResStatusCode;
        context.Response.ContentType = "application/json";

        byte[] buffer = Encoding.UTF8.GetBytes(responseString);
        try
        {
            // The content length is set before the first write to the output stream; if writing
            // fails, the response is aborted instead of closed.
            context.Response.ContentLength64 = buffer.Length;
            await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            context.Response.OutputStream.Close();
        }
        catch (Exception ex)
        {
            Logger.Log("[HTTP Server] Error writing response: " + ex.Message, LoggingTarget.Network, osu.Framework.Logging.LogLevel.Verbose, true);
            context.Response.Abort();
        }
    }

    /// <summary>
    /// Dispose the HTTP server.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
        _listener.Close();
        Logger.Log("[HTTP Server] Stopped.", LoggingTarget.Network);
    }

    #region Routes

    [HttpRoute("/", "GET")]
    public HttpResponse HandlePing(HttpListenerContext context)
    {
        return new HttpResponse(200, new
        {
            status = "ok",
            message = "this is your NorlaRix local HTTP server"
        });
    }

    /// <summary>
    /// Route methods are invoked synchronously through reflection, so this blocks on the async
    /// handler's Result to hand back an HttpResponse.
    /// </summary>
    [HttpRoute("/callback", "GET")]
    public HttpResponse HandleAuthCallbackRoute(HttpListenerContext context)
    {
        return this.HandleAuthCallback(context).Result;
    }

    private async Task<HttpResponse> HandleAuthCallback(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        string? authCode = query["code"];

        if (string.IsNullOrEmpty(authCode))
            return new HttpResponse(400, new
            {
                error = "No authorization code received."
            });

        string? issuer = query.Get("iss");

        // The iss query parameter must equal the Issuer of a request added through AddRequest;
        // otherwise the reply is 400 and no request is touched.
        if (issuer == null || !this.Requests.TryGetValue(issuer, out var request))
            return new HttpResponse(400, new { error = "NorlaRix doesn't expect a callback from that issuer" });

        // The code is stored on the request before the callback runs, so that CallbackProcess can
        // read it.
        request.Code = authCode;

        // When the callback reports failure, the request stays registered, so a later redirect
        // from the same issuer can try again.
        if (!await request.CallbackProcess(request))
            return new HttpResponse(500, new
            {
                error = "Failed to obtain access token."
            });

        Logger.Log("[HTTP Server] Authorization Completed for " + request.Issuer, LoggingTarget.Network);

        // Only a successful callback removes the request and marks it Completed.
        this.RemoveRequest(request);
        request.Completed = true;

        return new HttpResponse(200, new
        {
            status = "authorization successful"
        });
    }

    #endregion
}
