/*
 * Load builds a rating-coloured strip, the name and the rating of the Beatmap given at
 * construction, taking the colour from MapManager.GetDiffColour. Every frame Update gives a
 * 4-pixel white border while MapManager.CurrentDiff equals this Beatmap and none otherwise, so the
 * outline follows the current difficulty without any event. Hover fades the background lighter and
 * back; a click runs only the action passed in.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.SongSelection;

/// <summary>
/// One difficulty of the selected set: a strip in its rating colour, its name and its rating,
/// outlined while it is the current difficulty.
/// </summary>
public partial class DifficultyButton : Container
{
    /// <summary>
    /// Run on each click.
    /// </summary>
    private readonly Action _action;

    private Box _background = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    public Beatmap Beatmap { get; }

    public DifficultyButton(Beatmap beatmap, Action action)
    {
        Beatmap = beatmap;
        _action = action;

        // Fixed at 500 by 80; the border colour is set once here and only its thickness changes
        // later.
        Width = 500;
        Height = 80;
        Masking = true;
        CornerRadius = 10;
        BorderColour = Colour4.White;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Taken once at load, so the colours do not follow a later change of the rating.
        var colour = MapManager.GetDiffColour(Beatmap.DiffRating);

        // Built in Load because the colour and culture need the resolved managers; the rating is
        // rounded to two places in the game's culture, e.g. 4.567 shows as 4.57, or 4,57 where a
        // comma is the decimal mark.
        Children =
        [
            _background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1
            },
            new Box
            {
                RelativeSizeAxes = Axes.Y,
                Width = 10,
                Colour = colour
            },
            new SpriteText
            {
                Text = Beatmap.DifficultyName,
                Font = new FontUsage("Varela", 35),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 25
            },
            new SpriteText
            {
                Text = Math.Round(Beatmap.DiffRating, 2).ToString(GameBase.EffectiveCulture),
                Font = new FontUsage("Varela", 30, "Bold"),
                Colour = colour,
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight,
                X = -20
            }
        ];
    }

    protected override void Update()
    {
        base.Update();

        BorderThickness = MapManager.CurrentDiff == Beatmap ? 4 : 0;
    }

    /// <summary>
    /// Returning true marks the hover as handled here.
    /// </summary>
    protected override bool OnHover(HoverEvent e)
    {
        _background.FadeColour(GameColors.Foreground3, 100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        _background.FadeColour(GameColors.Foreground2, 100);
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        _action();
        return true;
    }
}
