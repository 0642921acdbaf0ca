using System.Numerics;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.UserInterface;

namespace NorlaRix.Game.UI.Elements;

/// <summary>
/// The game's slider: a thin track, the part left of the value filled with SliderColour, and a
/// round nub on the value.
/// </summary>
public partial class DDSliderBar<T> : SliderBar<T> where T : struct, INumber<T>, IMinMaxValue<T>
{
    /// <summary>
    /// Colour of the filled part and of the nub; set before the slider loads.
    /// </summary>
    public Colour4 SliderColour { get; init; } = GameColors.Primary;

    private Box _fill = null!;
    private CircularContainer _nub = null!;

    public DDSliderBar()
    {
        // Built here, as Current may be set (and the value shown) before the slider loads.
        Children =
        [
            new Container
            {
                RelativeSizeAxes = Axes.X,
                Height = 6,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Masking = true,
                CornerRadius = 3,
                Depth = 1,
                Children =
                [
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground4,
                        Depth = 1
                    },
                    _fill = new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Width = 0
                    }
                ]
            },
            _nub = new CircularContainer
            {
                RelativeSizeAxes = Axes.Y,
                Height = 0.8f,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.Centre,
                Masking = true,
                BorderThickness = 3,
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background
                }
            }
        ];
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        _fill.Colour = SliderColour;
        _nub.BorderColour = SliderColour;
    }

    protected override void Update()
    {
        base.Update();

        // The nub stays round whatever height the slider is given.
        _nub.Width = _nub.DrawHeight;
    }

    /// <summary>
    /// The value is the normalised 0 to 1 position along the track.
    /// </summary>
    protected override void UpdateValue(float value)
    {
        _fill.Width = value;
        _nub.X = value;
    }
}
