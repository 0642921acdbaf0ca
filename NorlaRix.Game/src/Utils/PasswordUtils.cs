using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NorlaRix.Game.Localisation.Strings.Modules;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Utils;

/// <summary>
/// The rules a new account's password must follow, and the check against passwords known from data
/// breaches.
/// </summary>
public static class PasswordUtils
{
    private static readonly HttpClient client = new();

    /// <summary>
    /// Each rule's text, as shown in the register form's checklist, and its test.
    /// </summary>
    public static IReadOnlyList<(LocalisableString Text, Func<string, bool> Test)> Rules { get; } =
    [
        (RegisterFormStrings.MinimumLength, password => password.Length >= 12),
        (RegisterFormStrings.UppercaseRequired, password => password.Any(char.IsUpper)),
        (RegisterFormStrings.LowercaseRequired, password => password.Any(char.IsLower)),
        (RegisterFormStrings.DigitRequired, password => password.Any(char.IsDigit)),
        (RegisterFormStrings.SpecialCharacterRequired, password => password.Any(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c))),
        (RegisterFormStrings.RepeatedCharacters, password => !Enumerable.Range(0, Math.Max(0, password.Length - 3))
                                                                        .Any(i => password[i] == password[i + 1] && password[i] == password[i + 2] && password[i] == password[i + 3])),
    ];

    /// <summary>
    /// Every rule's text with whether the password passes it, in the order of Rules.
    /// </summary>
    public static IEnumerable<KeyValuePair<LocalisableString, bool>> ValidatePassword(string password)
        => Rules.Select(rule => new KeyValuePair<LocalisableString, bool>(rule.Text, rule.Test(password)));

    /// <summary>
    /// Asks the Pwned Passwords service whether the password appears in known breaches. Only the
    /// first five hex digits of its SHA-1 are sent; the match on the rest is made here.
    /// </summary>
    public static async Task<bool> IsPasswordPwned(string password)
    {
        var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(password)));

        var response = await client.GetStringAsync($"https://api.pwnedpasswords.com/range/{hash[..5]}");

        // Each line is "SUFFIX:COUNT".
        return response.Split('\n')
                       .Select(line => line.Trim().Split(':'))
                       .Any(parts => parts.Length == 2 && parts[0].Equals(hash[5..], StringComparison.OrdinalIgnoreCase) && parts[1] != "0");
    }
}
