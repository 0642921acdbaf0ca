// A stand-in for the game's online server. One origin serves what the game splits over its
// gateway, storage and auth servers (the game's NORLARIX_GATEWAY points all three at it): the REST
// API under /api, the OpenID Connect endpoints under /realms/{realm}, the hub at /hub, and the
// seeding routes under /_seed; beside them, the wiki's file tree and pages (WikiEndpoints.cs).
// Everything is kept in memory and lost when it stops.
//
// Address: --urls or ASPNETCORE_URLS, else http://127.0.0.1:5099.
using System.Xml.Linq;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using NorlaRix.OnlineServer;

var builder = WebApplication.CreateBuilder(args);

if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5099");

builder.Services.AddSingleton<Store>();
// Nothing here is protected with the framework's data-protection keys: they stay in memory too.
builder.Services.Configure<KeyManagementOptions>(options => options.XmlRepository = new MemoryXmlRepository());
builder.Services.AddAuthentication(TokenAuthHandler.Scheme)
       .AddScheme<AuthenticationSchemeOptions, TokenAuthHandler>(TokenAuthHandler.Scheme, null);
builder.Services.AddAuthorization();
builder.Services.AddSignalR();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();

// The game's settings page probes the gateway and storage roots for a 200.
app.MapGet("/", () => "NorlaRix online server stand-in");

AuthEndpoints.Map(app);
UserEndpoints.Map(app);
ChatEndpoints.Map(app);
BeatmapEndpoints.Map(app);
SeedEndpoints.Map(app);
WikiEndpoints.Map(app);
UpdateEndpoints.Map(app);
app.MapHub<GameHub>("/hub");

app.Run();

/// <summary>
/// The data-protection key store, in memory.
/// </summary>
internal class MemoryXmlRepository : IXmlRepository
{
    private readonly List<XElement> _elements = [];

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        lock (_elements)
            return _elements.ToList();
    }

    public void StoreElement(XElement element, string friendlyName)
    {
        lock (_elements)
            _elements.Add(element);
    }
}
