// A stand-in for the wiki's two hosts, served beside the online server stand-in (the game's
// NORLARIX_GATEWAY moves both wiki addresses onto it), for any owner, repository and branch:
//   GET /repos/{owner}/{repo}/git/trees/{branch}  the code-hosting API's file tree, the whole tree
//       (the game asks for it with recursive=true), each entry's path and type ("tree" for a
//       folder, "blob" for a file). Like that API, it refuses a request with no User-Agent (403).
//   GET /{owner}/{repo}/{branch}/{path}           a file, raw
//   PUT /_seed/wiki/{path}                        body the page's Markdown; its folders come with it
// The pages are kept in memory, apart from the rest of the server's state.
namespace NorlaRix.OnlineServer;

public static class WikiEndpoints
{
    public static void Map(WebApplication app)
    {
        // Each file's path in the repository, and its text.
        var files = new Dictionary<string, string>();

        app.MapPut("/_seed/wiki/{**path}", async (string path, HttpContext context) =>
        {
            using var reader = new StreamReader(context.Request.Body);
            var text = await reader.ReadToEndAsync();
            lock (files)
                files[path] = text;
            return Results.Text(path);
        });

        app.MapGet("/repos/{owner}/{repo}/git/trees/{branch}", (HttpContext context) =>
        {
            if (string.IsNullOrEmpty(context.Request.Headers.UserAgent))
                return Results.Text("Request forbidden by administrative rules. Please make sure your request has a User-Agent header.", statusCode: 403);

            lock (files)
            {
                var folders = files.Keys.SelectMany(Folders).Distinct().Select(path => new { path, type = "tree" });
                var tree = files.Keys.Select(path => new { path, type = "blob" }).Concat(folders).OrderBy(e => e.path, StringComparer.Ordinal);
                return Json.Ok(new { tree });
            }
        });

        app.MapGet("/{owner}/{repo}/{branch}/{**path}", (string path) =>
        {
            lock (files)
                return files.TryGetValue(path, out var text) ? Results.Text(text) : Results.NotFound();
        });
    }

    /// <summary>
    /// The folders above a path: "a/b/c.md" gives "a" and "a/b".
    /// </summary>
    private static IEnumerable<string> Folders(string path)
    {
        var parts = path.Split('/');
        for (int i = 1; i < parts.Length; i++)
            yield return string.Join('/', parts[..i]);
    }
}
