// A stand-in for the game's online server: chat over REST (channels, histories, direct messages).
// Public messages arrive through the hub (GameHub). A direct message to oneself that starts with
// "/ban NAME", "/restrict NAME" or "/restore NAME" is a moderation command (UserManager): NAME is
// the target's safe name; restrict and restore need MODERATE_USERS, ban needs MANAGE_USERS, and
// the caller's authority must be above the target's.
using Microsoft.AspNetCore.SignalR;
using NorlaRix.Common.Server.Packets.Chat;

namespace NorlaRix.OnlineServer;

public static class ChatEndpoints
{
    /// <summary>
    /// A history page: the newest messages, oldest first.
    /// </summary>
    private const int page_size = 50;

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/chat/channels", (Store store) =>
        {
            lock (store)
                return Json.Ok(store.Channels.ToList());
        });

        app.MapGet("/api/chat/channels/{id:int}/messages", (int id, Store store) =>
        {
            lock (store)
            {
                if (store.Channels.All(c => c.ID != id))
                    return Results.NotFound();
                return Json.Ok(store.PublicMessages.Where(m => m.ChannelID == id).TakeLast(page_size).ToList());
            }
        });

        app.MapGet("/api/chat/direct/{id}/messages", (string id, HttpContext context, Store store) =>
        {
            var caller = Json.Caller(context);
            lock (store)
                return Json.Ok(store.PrivateMessages.Where(m => (m.SenderID == caller && m.User == id) || (m.SenderID == id && m.User == caller)).TakeLast(page_size).ToList());
        }).RequireAuthorization();

        app.MapPost("/api/chat/direct/{id}/messages", async (string id, HttpContext context, Store store, IHubContext<GameHub> hub) =>
        {
            var caller = Json.Caller(context)!;
            var content = (string?)(await Json.Read(context.Request))?["content"];
            if (string.IsNullOrWhiteSpace(content))
                return Json.Error(400, "content", "content is required.");

            if (id == caller && content.StartsWith('/'))
            {
                lock (store)
                    return Command(store, store.User(caller)!, content);
            }

            PrivateMessage message;
            lock (store)
            {
                if (store.User(id) == null)
                    return Results.NotFound();
                message = store.AddPrivateMessage(store.User(caller)!, id, content);
            }

            // Both sides see it when the server sends it back.
            await GameHub.Send(hub.Clients.Users(caller, id), message);
            return Json.Ok(message);
        }).RequireAuthorization();
    }

    private static IResult Command(Store store, UserRecord caller, string content)
    {
        var parts = content[1..].Split(' ', 2, StringSplitOptions.TrimEntries);
        var (role, permission) = parts[0] switch
        {
            "ban" => ("banned", "MANAGE_USERS"),
            "restrict" => ("restricted", "MODERATE_USERS"),
            "restore" => ("default", "MODERATE_USERS"),
            _ => (null, null)
        };

        if (role == null || parts.Length < 2)
            return Json.Error(400, "command", "Commands are /ban NAME, /restrict NAME and /restore NAME.");

        var target = store.UserByName(parts[1]);
        if (target == null)
            return Results.NotFound();
        if (!caller.Permissions.Contains(permission!) || caller.Authority <= target.Authority)
            return Json.Error(403, "permission", "You may not do this to this user.");

        target.Roles = [role];
        // A banned user's sessions end: their tokens can no longer be refreshed.
        if (role == "banned")
            store.Sessions.RemoveAll(s => s.UserId == target.ID);
        return Json.Ok(target.Public());
    }
}
