// A stand-in for the game's online server: the routes through which whoever runs it, or a test,
// fills it. It starts with the user "player" (role default) and the channel 1 "general".
//   POST /_seed/user        JSON {name, email?, roles?: ["default"|"moderator"|...]} → the user
//   POST /_seed/beatmapset  ?owner=NAME (default "player"), body a .ddz archive → the set
//   POST /_seed/news        JSON {title, subtitle, time, content_url, image_url}, shown in order
//   PUT  /_seed/wiki/{path}     body a wiki page's Markdown (WikiEndpoints.cs)
//   POST /_seed/channel     JSON {name} → the channel
//   PUT  /_seed/version/{feed}  body the version as text (feed: latest, major or mandatory)
//   GET  /_seed/captcha/{id}    the code of a captcha this server issued
namespace NorlaRix.OnlineServer;

public static class SeedEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/_seed/user", async (HttpContext context, Store store) =>
        {
            var body = await Json.Read(context.Request);
            var name = (string?)body?["name"];
            var roles = body?["roles"]?.ToObject<List<string>>() ?? ["default"];
            if (string.IsNullOrWhiteSpace(name) || roles.Any(r => Store.Roles.All(role => role.Name != r)))
                return Json.Error(400, "arguments", "name is required; roles are names of the server's roles.");

            lock (store)
            {
                if (store.UserByName(name) != null)
                    return Json.Error(400, "username_taken", "This username is taken.");
                return Json.Ok(store.AddUser(name.Trim(), (string?)body!["email"], roles));
            }
        });

        app.MapPost("/_seed/beatmapset", async (HttpContext context, Store store, string? owner) =>
        {
            var archive = await Json.ReadBytes(context.Request);
            lock (store)
            {
                var user = store.UserByName(owner ?? Store.DefaultUserName);
                if (user == null)
                    return Json.Error(404, "owner", "There is no user with this name.");

                var set = BeatmapEndpoints.Import(store, archive, user.ID, null);
                return set == null ? Json.Error(400, "content", "The archive holds no readable *.map.json.") : Json.Ok(set);
            }
        });

        app.MapPost("/_seed/news", async (HttpContext context, Store store) =>
        {
            var body = await Json.Read(context.Request);
            if (body == null)
                return Json.Error(400, "arguments", "A JSON object is required.");

            lock (store)
            {
                store.News.Add(body);
                return Json.Ok(store.News);
            }
        });

        app.MapPost("/_seed/channel", async (HttpContext context, Store store) =>
        {
            var name = (string?)(await Json.Read(context.Request))?["name"];
            if (string.IsNullOrWhiteSpace(name))
                return Json.Error(400, "arguments", "name is required.");

            lock (store)
                return Json.Ok(store.AddChannel(name));
        });

        app.MapPut("/_seed/version/{feed}", async (string feed, HttpContext context, Store store) =>
        {
            using var reader = new StreamReader(context.Request.Body);
            var text = (await reader.ReadToEndAsync()).Trim();
            lock (store)
                store.Versions[feed] = text;
            return Results.Text(text);
        });

        app.MapGet("/_seed/captcha/{id}", (string id, Store store) =>
        {
            lock (store)
                return store.Captchas.TryGetValue(id, out var code) ? Results.Text(code) : Results.NotFound();
        });
    }
}
