/*
 * Tests DeltaWebRequest over loopback HTTP. One test aims a request at a port nothing listens on
 * and expects null from the perform call, the stored response, the JSON and text reads and the
 * static QuickRequest. The other serves a single reply from an HttpListener task that is started
 * before the request is sent and awaited after it, then checks the status, the JSON body, a
 * response header and the raw text.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;

namespace NorlaRix.Tests;

public class DeltaWebRequestTests
{
    /// <summary>
    /// Binding port 0 makes the OS pick an unused port; stopping the listener releases it so the
    /// caller can reuse the number.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task UnreachableServerGivesNoResponse()
    {
        string url = $"http://127.0.0.1:{FreePort()}/api/users/1";
        var request = new DeltaWebRequest(HttpMethod.Get, url);

        Assert.Null(await request.AsyncPerform());
        Assert.Null(request.Response);
        Assert.Null(await request.GetJson<User>());
        Assert.Null(request.GetString());
        Assert.Null(await DeltaWebRequest.QuickRequest(HttpMethod.Get, url));
    }

    [Fact]
    public async Task ResponseIsReadAsJsonTextAndHeaders()
    {
        string prefix = $"http://127.0.0.1:{FreePort()}/";
        using var server = new HttpListener();
        server.Prefixes.Add(prefix);
        server.Start();
        var answered = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            // The body is a one-user list only if the query dictionary arrived encoded as
            // "query=a%20b&limit=5", in that order, and the X-Test header was sent; any other
            // request gets "[]", which makes Assert.Single fail.
            string body = context.Request.Url!.PathAndQuery == "/api/users/search?query=a%20b&limit=5" && context.Request.Headers["X-Test"] == "yes"
                ? "[{\"id\": 7, \"name\": \"someone\"}]"
                : "[]";
            context.Response.AddHeader("X-Resolver", "r1");
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        });

        var request = new DeltaWebRequest(HttpMethod.Get, prefix + "api/users/search", new Dictionary<string, string> { { "query", "a b" }, { "limit", "5" } });
        request.SetHeader("X-Test", "yes");
        var users = await request.GetJson<List<User>>(false);
        // Awaiting the server task rethrows any exception it raised, so a listener failure fails
        // the test.
        await answered;

        Assert.Equal(HttpStatusCode.OK, request.Response!.StatusCode);
        Assert.Equal("someone", Assert.Single(users!).Name);
        Assert.Equal("r1", request.GetHeader("X-Resolver"));
        Assert.StartsWith("[{", request.GetString());
    }
}
