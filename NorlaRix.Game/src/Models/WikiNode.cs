using System.Collections.Generic;

namespace NorlaRix.Game.Models;

/// <summary>
/// A folder of the wiki: its sub-folders and its pages.
/// </summary>
public class WikiNode
{
    public WikiNode(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public List<WikiNode> UnderlyingNodes { get; } = [];

    public List<WikiPage> UnderlyingPages { get; } = [];
}
