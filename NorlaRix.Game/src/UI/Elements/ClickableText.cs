/*
 * Text that fades between OriginColour and HoverColour over 100 ms on hover, runs OnClickEvents on
 * click, and supplies tooltip data.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK.Graphics;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;

namespace NorlaRix.Game.UI.Elements;

public partial class ClickableText : SpriteText, ITabbableDrawable, IHasTooltip
{
    public ColourInfo HoverColour { get; set; } = GameColors.PrimarySubtle;
    public ColourInfo OriginColour { get; set; } = Color4.White;
    public Func<Drawable>? GetTooltipTask { get; init; }
    public Drawable? CustomTooltipDrawable { get; set; }
    public Action? OnClickEvents { get; set; }
    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    /// <summary>
    /// When GetTooltipTask is set, it wins over CustomTooltipDrawable and is invoked on each read.
    /// </summary>
    public Drawable? CustomTooltip => GetTooltipTask == null ? CustomTooltipDrawable : GetTooltipTask.Invoke();
    public ITabbableDrawable NextTab { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Colour comes from OriginColour only here at load, so a later change to OriginColour
        // shows only after the next hover ends.
        Colour = OriginColour;
    }

    protected override bool OnHover(HoverEvent e)
    {
        this.FadeColour(HoverColour, 100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        this.FadeColour(OriginColour, 100);
    }

    protected override bool OnClick(osu.Framework.Input.Events.ClickEvent e)
    {
        // The click counts as handled whether or not a handler is set.
        OnClickEvents?.Invoke();
        return true;
    }
}
