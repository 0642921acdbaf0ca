// A stand-in for the game's online server: the game's update packages. A package is a zip of the
// program's files for one version, which the game's Updater downloads when that version is newer
// than its own on its update feed (the feed's version is seeded with PUT /_seed/version/{feed}).
//   PUT /_seed/package/{version}       body the zip → stored for that version
//   GET /api/client/download?version=X  the stored zip, 404 when none was seeded
namespace NorlaRix.OnlineServer;

public static class UpdateEndpoints
{
    public static void Map(WebApplication app)
    {
        var packages = new Dictionary<string, byte[]>();

        app.MapPut("/_seed/package/{version}", async (string version, HttpContext context) =>
        {
            var package = await Json.ReadBytes(context.Request);
            lock (packages)
                packages[version] = package;
            return Results.Text(version);
        });

        app.MapGet("/api/client/download", (string? version) =>
        {
            lock (packages)
                return packages.TryGetValue(version ?? string.Empty, out var package) ? Results.File(package, "application/zip", $"NorlaRix-{version}.zip") : Results.NotFound();
        });
    }
}
