using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace NorlaRix.Game.Utils;

public static class StringUtils
{
    private static readonly HttpClient client = new();

    /// <summary>
    /// Puts a space before each capital that starts a new word: "HitObject" gives "Hit Object",
    /// "NoFail" gives "No Fail".
    /// </summary>
    public static string SplitCamelCase(this string text)
        => Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");

    /// <summary>
    /// The number of single-character insertions, deletions or substitutions turning one string into
    /// the other.
    /// </summary>
    public static int LevenshteinDistance(string source, string target)
    {
        var previous = new int[target.Length + 1];
        var current = new int[target.Length + 1];

        for (int j = 0; j <= target.Length; j++)
            previous[j] = j;

        for (int i = 1; i <= source.Length; i++)
        {
            current[0] = i;

            for (int j = 1; j <= target.Length; j++)
            {
                int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
            }

            (previous, current) = (current, previous);
        }

        return previous[target.Length];
    }

    /// <summary>
    /// Whether the address serves an image, from the content type the server answers a HEAD
    /// request with; an address that cannot be reached is not an image.
    /// </summary>
    public static async Task<bool> IsImageUrl(this string url)
    {
        try
        {
            using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
            return response.IsSuccessStatusCode && response.Content.Headers.ContentType?.MediaType?.StartsWith("image/") == true;
        }
        catch (Exception e) when (e is HttpRequestException or InvalidOperationException or TaskCanceledException)
        {
            return false;
        }
    }
}
