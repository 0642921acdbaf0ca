namespace NorlaRix.Common.Utils;

/// <summary>
/// Family and weight names for FontUsage.
/// </summary>
public static class FontUtils
{
    public const string Varela = "Varela";

    public const string Bold = "Bold";
}
