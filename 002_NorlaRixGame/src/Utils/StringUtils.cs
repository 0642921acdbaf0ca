using System;
using System.Text.RegularExpressions;

namespace NorlaRix.Game.Utils;

public static class StringUtils
{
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
}
