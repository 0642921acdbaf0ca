// A stand-in for the game's online server: accounts (ApiUris users, captcha, roles, recent scores,
// socials, relationship). Registration needs a captcha this server issued, answered with the
// code it drew; the image is blank, so the code is printed on the console when the captcha is
// issued, and GET /_seed/captcha/{id} gives it too.
using System.Security.Cryptography;

namespace NorlaRix.OnlineServer;

/// <summary>
/// Maps the account routes onto the app, and each handler reads or changes the shared Store only
/// while holding its lock. A captcha's code is kept in Store.Captchas under a random id, which is
/// returned in the X-Resolver header and which registration expects back as resolver_id;
/// registration removes that entry before checking anything else. The caller's id from the access
/// token controls what a caller sees: their own email, and whether they follow or are followed.
/// Only /me and relationship require a token, and elsewhere a missing token leaves the caller null.
/// Following adds or removes the (follower, followed) pair in Store.Follows and answers with counts
/// recomputed from that set.
/// </summary>
public static class UserEndpoints
{
    private const string captcha_alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/users/me", (HttpContext context, Store store) =>
        {
            lock (store)
                return Json.Ok(store.User(Json.Caller(context))!);
        }).RequireAuthorization();

        // order_by is not read: the game only asks for 0, by name; order_direction 1 reverses it.
        // friends=1 keeps the users who follow the caller and whom the caller follows.
        app.MapGet("/api/users/search", (HttpContext context, Store store, string? query, int? limit, string? friends, string? order_direction) =>
        {
            var caller = Json.Caller(context);
            lock (store)
            {
                var users = store.Users.Where(u => u.Name.Contains(query ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                if (friends == "1")
                    users = users.Where(u => caller != null && store.Follows.Contains((caller, u.ID)) && store.Follows.Contains((u.ID, caller)));
                users = order_direction == "1" ? users.OrderByDescending(u => u.Name) : users.OrderBy(u => u.Name);
                return Json.Ok(users.Take(Math.Clamp(limit ?? 25, 1, 100)).Select(u => u.Public()).ToList());
            }
        });

        app.MapGet("/api/users/{id}", (string id, HttpContext context, Store store) =>
        {
            lock (store)
            {
                var user = store.User(id);
                if (user == null)
                    return Results.NotFound();
                return Json.Ok(user.ID == Json.Caller(context) ? user : user.Public());
            }
        });

        app.MapGet("/api/captcha", (HttpContext context, Store store) =>
        {
            var id = Guid.NewGuid().ToString("N");
            var code = new string(Enumerable.Range(0, 6).Select(_ => captcha_alphabet[RandomNumberGenerator.GetInt32(captcha_alphabet.Length)]).ToArray());
            lock (store)
                store.Captchas[id] = code;
            Console.WriteLine($"Captcha {id}: {code}");

            context.Response.Headers["X-Resolver"] = id;
            return Results.File(BlankBitmap(200, 70), "image/bmp");
        });

        app.MapPost("/api/users", async (HttpContext context, Store store) =>
        {
            var body = await Json.Read(context.Request);
            string? resolverId = (string?)body?["resolver_id"], resolverCode = (string?)body?["resolver_code"];
            string? email = (string?)body?["email"], name = (string?)body?["username"], password = (string?)body?["password"];

            lock (store)
            {
                // A captcha is answered once, right or wrong.
                if (resolverId == null || !store.Captchas.Remove(resolverId, out var code) || !string.Equals(code, resolverCode?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return Json.Error(400, "captcha", "The captcha answer is wrong.");
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                    return Json.Error(400, "arguments", "username, email and password are required.");
                if (store.UserByName(name) != null)
                    return Json.Error(400, "username_taken", "This username is taken.");
                if (store.Users.Any(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Json.Error(400, "mail_taken", "This email address is taken.");

                return Json.Ok(store.AddUser(name.Trim(), email.Trim(), ["default"]));
            }
        });

        app.MapGet("/api/users/{id}/roles", (string id, Store store) =>
        {
            lock (store)
            {
                var user = store.User(id);
                if (user == null)
                    return Results.NotFound();
                return Json.Ok(user.HeldRoles.Select(r => new Dictionary<string, object>
                {
                    ["id"] = r.Id,
                    ["authority"] = r.Authority,
                    ["label_key"] = r.Name,
                    ["label_colour"] = r.Colour
                }).ToList());
            }
        });

        // Every play of the user, completed or not, newest first.
        app.MapGet("/api/users/{id}/scores/recent", (string id, Store store) =>
        {
            lock (store)
            {
                if (store.User(id) == null)
                    return Results.NotFound();
                return Json.Ok(store.Scores.Where(s => s.UserID == id).OrderByDescending(s => s.CreatedAt).Take(50).ToList());
            }
        });

        app.MapGet("/api/users/{id}/socials", (string id, HttpContext context, Store store) =>
        {
            lock (store)
            {
                if (store.User(id) == null)
                    return Results.NotFound();
                return Json.Ok(store.Socials(id, Json.Caller(context)));
            }
        });

        app.MapPut("/api/users/{id}/relationship", async (string id, HttpContext context, Store store) =>
        {
            var caller = Json.Caller(context)!;
            var follow = (bool?)(await Json.Read(context.Request))?["follow"];
            lock (store)
            {
                if (store.User(id) == null)
                    return Results.NotFound();
                if (follow == null || id == caller)
                    return Json.Error(400, "arguments", "follow is required, and users cannot follow themselves.");

                if (follow.Value)
                    store.Follows.Add((caller, id));
                else
                    store.Follows.Remove((caller, id));
                return Json.Ok(store.Socials(id, caller));
            }
        }).RequireAuthorization();
    }

    /// <summary>
    /// A white 24-bit BMP image.
    /// </summary>
    private static byte[] BlankBitmap(int width, int height)
    {
        int stride = (width * 3 + 3) / 4 * 4, size = 54 + stride * height;
        var bytes = new byte[size];
        var writer = new BinaryWriter(new MemoryStream(bytes));
        writer.Write("BM"u8);
        writer.Write(size);
        writer.Write(0);
        writer.Write(54);
        writer.Write(40);
        writer.Write(width);
        writer.Write(height);
        writer.Write((short)1);
        writer.Write((short)24);
        Array.Fill(bytes, (byte)0xFF, 54, stride * height);
        return bytes;
    }
}
