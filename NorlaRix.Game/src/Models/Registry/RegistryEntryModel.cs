using System;
using osu.Framework.Bindables;

namespace NorlaRix.Game.Models.Registry;

/// <summary>
/// One value shown in the registry window: a property of a registry folder or a setting of a
/// config manager. Edits go through Set, which runs the Setter handlers given by the owner.
/// </summary>
public class RegistryEntryModel
{
    public string Name { get; init; }

    public Type Type { get; init; }

    public object Value { get; set; }

    public bool ReadOnly { get; init; }

    /// <summary>
    /// The setting's bindable, for entries read from a config manager; the row follows its changes.
    /// </summary>
    public IBindable? Bindable { get; init; }

    /// <summary>
    /// Writes a new value to where the entry comes from.
    /// </summary>
    public event Action<object>? Setter;

    /// <summary>
    /// Hands the value to the Setter handlers and keeps it as the entry's Value. A handler that
    /// throws leaves Value unchanged; the exception is returned instead of thrown, null meaning
    /// the value was taken.
    /// </summary>
    public Exception? Set(object value)
    {
        try
        {
            Setter?.Invoke(value);
        }
        catch (Exception e)
        {
            return e;
        }

        Value = value;
        return null;
    }
}
