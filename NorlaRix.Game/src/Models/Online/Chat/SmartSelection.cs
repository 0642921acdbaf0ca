using osu.Framework.Graphics;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Models.Online.Chat;

/// <summary>
/// One proposal of the chat's smart selector: what is shown in the list (Icon, DisplayName,
/// Label, Source, FullSourceName), what is inserted in the message when it is picked (Value), and
/// what the typed query is ranked against (SearchableValue).
/// </summary>
public class SmartSelection
{
    public string FullSourceName { get; init; }

    public string DisplayName { get; init; }

    public Drawable Icon { get; init; }

    public LocalisableString Label { get; init; }

    public string Source { get; init; }

    public string Value { get; init; }

    public string SearchableValue { get; init; }
}
