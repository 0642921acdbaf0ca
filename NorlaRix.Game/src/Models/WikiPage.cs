namespace NorlaRix.Game.Models;

/// <summary>
/// A wiki page: its title (the file name without extension) and the address of its Markdown.
/// </summary>
public class WikiPage
{
    public string Name { get; init; }

    public string Url { get; init; }
}
