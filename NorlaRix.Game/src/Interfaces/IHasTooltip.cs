/*
 * Tooltip data: a title, a description and an optional custom drawable, all nullable so any of
 * them can be absent.
 */
using osu.Framework.Graphics;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Interfaces;

public interface IHasTooltip
{
    LocalisableString? TooltipText { get; }
    LocalisableString? TooltipDesc { get; }
    Drawable? CustomTooltip { get; }
}
