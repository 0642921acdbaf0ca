using System;
using NorlaRix.Game.Enums.SDK;
using osu.Framework.Graphics.Textures;

namespace NorlaRix.Game.Models.SDK;

/// <summary>
/// A plugin assembly known to the PluginManager, with what its Main class declares. Two loads of
/// the same file are two plugins: equality is by reference.
/// </summary>
public class Plugin
{
    public Plugin(string file, string name, string author, Version version, string description, Type mainType, PluginState state)
    {
        File = file;
        Name = name;
        Author = author;
        Version = version;
        Description = description;
        MainType = mainType;
        State = state;
    }

    /// <summary>
    /// The path the plugin was loaded from.
    /// </summary>
    public string File { get; }

    /// <summary>
    /// Name, author, version and description are null when Main lacks the attribute.
    /// </summary>
    public string Name { get; }

    public string Author { get; }

    public Version Version { get; }

    public string Description { get; }

    /// <summary>
    /// The plugin's Main class, derived from PluginBase.
    /// </summary>
    public Type MainType { get; }

    public PluginState State { get; set; }

    /// <summary>
    /// Null shows the default plugin icon.
    /// </summary>
    public Texture? Icon { get; set; }
}
