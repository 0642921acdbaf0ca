using osu.Framework.Bindables;
using osu.Framework.Graphics.UserInterface;

namespace NorlaRix.Game.UI.Elements.Shims;

/// <summary>
///     A version of <see cref="CircularProgress" /> which gains properties like init-only current, etc.
/// </summary>
public partial class CircularProgress : osu.Framework.Graphics.UserInterface.CircularProgress
{
    private readonly BindableDouble _current;

    /// <summary>
    /// Starts at 0 so Progress is defined before any value arrives.
    /// </summary>
    public CircularProgress()
        => Current = new BindableDouble
        {
            Value = 0
        };

    public new BindableDouble Current
    {
        get => _current;
        init
        {
            _current = value;
            // Runs immediately, so Progress matches whatever bindable is supplied at init.
            _current.BindValueChanged(e =>
            {
                Progress = e.NewValue;
            }, true);
        }
    }
}
