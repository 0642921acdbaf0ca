/*
 * A text button with a dim translucent fill and text in its accent colour, which plays a sample on
 * hover. On hover it either fills with the accent colour or, when IncreaseCTAHighlight is set,
 * slides two slanted accent boxes inward from the ends. In both cases the text fades to black.
 * Clicking flashes the fill and runs OnClickEvent. Clearing HandleInput darkens the whole button
 * and makes hover and click do nothing. After load, text that is too wide is shrunk to fit.
 */
using System;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements;

public partial class UIButton : Container, IHasTooltip, ITabbableDrawable
{
    private readonly Colour4 _sColour;

    private readonly LocalisableString _text;

    private Box _box;
    private Container _container;
    private Sample _hoverSample;
    /// <summary>
    /// Backing field for HandleInput; the button starts enabled.
    /// </summary>
    private bool _handle = true;

    private Vector2 _sSize;

    private Box _leftHighlightButton;
    private Box _rightHighlightButton;

    public UIButton(LocalisableString text, Vector2 position, Vector2 size, Colour4 colour, Action action,
        Anchor anchor, Anchor origin)
    {
        Origin = origin;
        Anchor = anchor;
        Size = size;
        _sSize = size;
        Position = position;
        _sColour = colour;
        OnClickEvent = action;
        _text = text;
        // The font size is first taken from the height here. A value of -1, set before load, makes
        // Load compute it again from the draw height.
        SFontSize = DrawHeight * 0.7f;
        FontFamily = "Varela";
    }

    public Action OnClickEvent { get; set; }
    public SpriteText SText { get; set; }
    protected internal float SFontSize { get; set; }

    protected internal string FontFamily { get; set; }

    public float CornerRadiusOverride { get; init; } = -1f;

    public bool HandleInput
    {
        get => _handle;
        set
        {
            _handle = value;
            // Colour multiplies into every child, so halving the brightness dims the fill, the
            // highlights and the text together. The setter has no equality check, so every
            // assignment reapplies the colour.
            Colour = value ? Colour4.White : Colour4.White.Darken(0.5f);
        }
    }

    public bool IncreaseCTAHighlight { get; init; } = false;

    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable CustomTooltip { get; set; } = null;

    public ITabbableDrawable NextTab { get; set; }

    /// <summary>
    /// Any negative override falls back to a quarter of the height; for example, a height of 40
    /// gives a radius of 10.
    /// </summary>
    private float ComputedCornerRadius => CornerRadiusOverride < 0 ? DrawHeight / 4 : CornerRadiusOverride;

    /// <summary>
    /// Idle fill: each accent channel divided by 10 at half alpha, so a red of 1.0 becomes 0.1.
    /// </summary>
    private Colour4 ComputedDefaultColour => new Colour4(_sColour.R / 10, _sColour.G / 10, _sColour.B / 10, 0.5f);

    [BackgroundDependencyLoader]
    private void Load(AudioManager audio)
    {
        _hoverSample = audio.Samples.Get("button-hover.wav");
        SFontSize = SFontSize == -1f ? DrawHeight * 0.7f : SFontSize;
        _box = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Colour = ComputedDefaultColour,
        };
        _container = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Masking = true,
            BorderThickness = 0,
            CornerRadius = ComputedCornerRadius,
            BorderColour = _sColour,
            Children = new Drawable[]
            {
                _box
            }
        };

        if (IncreaseCTAHighlight)
        {
            // The width is 4 times the radius, with origin TopRight at X = 4r, so this box spans
            // the leftmost 4r. The shear factor is twice the height-to-width ratio.
            _container.Add(_leftHighlightButton = new Box
            {
                Width = ComputedCornerRadius * 4,
                Origin = Anchor.TopRight,
                X = ComputedCornerRadius * 4,
                Shear = new Vector2(DrawHeight / DrawWidth * 2, 0),
                RelativeSizeAxes = Axes.Y,
                Colour = _sColour
            });

            // The mirror of the left box: anchored BottomRight with origin BottomLeft at X = -4r,
            // so it spans the rightmost 4r.
            _container.Add(_rightHighlightButton = new Box
            {
                Width = ComputedCornerRadius * 4,
                X = -ComputedCornerRadius * 4,
                Colour = _sColour,
                Shear = new Vector2(DrawHeight / DrawWidth * 2, 0),
                RelativeSizeAxes = Axes.Y,
                Anchor = Anchor.BottomRight,
                Origin = Anchor.BottomLeft
            });
        }

        Children = new Drawable[]
        {
            _container,

            SText = new SpriteText
            {
                Text = _text,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Font = new FontUsage(FontFamily, SFontSize),
                Colour = _sColour
            }
        };

        // Runs once sizes are known. If the text is wider than the button minus 20, the font is
        // scaled by the ratio. For example, a width of 200 with text 240 wide gives (200 - 20) /
        // 240 = 0.75 of the size.
        OnLoadComplete += s =>
        {
            if (SText.DrawWidth > DrawWidth - 20)
                SText.Font =
                    new FontUsage(FontFamily, SFontSize * ((DrawWidth - 20) / SText.DrawWidth));
        };
    }

    protected override bool OnHover(HoverEvent e)
    {
        if (HandleInput)
        {
            if (IncreaseCTAHighlight)
            {
                // Each box grows to half the width plus 4r and keeps its outer edge in place. With
                // W = 200 and r = 10, the left box covers 0 to 140 and the right box covers 60 to
                // 200, so together they fill the button.
                _leftHighlightButton.MoveToX(DrawWidth / 2 + ComputedCornerRadius * 4, 100, Easing.Out).ResizeWidthTo(
                    DrawWidth / 2 + ComputedCornerRadius * 4, 100, Easing.Out);
                _rightHighlightButton.MoveToX(-(DrawWidth / 2 + ComputedCornerRadius * 4), 100, Easing.Out).ResizeWidthTo(
                    DrawWidth / 2 + ComputedCornerRadius * 4, 100, Easing.Out);
            }
            else
                _box.FadeColour(_sColour, 100);
            SText.FadeColour(Colour4.Black, 100);
            _hoverSample.Play();
            return base.OnHover(e);
        }

        // While disabled the hover is not handled, so no sample or colour change happens.
        return false;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        if (HandleInput)
        {
            if (IncreaseCTAHighlight)
            {
                // The boxes shrink back to their idle 4r ends, taking 300 ms compared with 100 ms
                // on the way in.
                _leftHighlightButton.MoveToX(ComputedCornerRadius * 4, 300, Easing.Out).ResizeWidthTo(ComputedCornerRadius * 4,
                    300, Easing.Out);
                _rightHighlightButton.MoveToX(-ComputedCornerRadius * 4, 300, Easing.Out).ResizeWidthTo(ComputedCornerRadius * 4,
                    300, Easing.Out);
            }
            else
                _box.FadeColour(ComputedDefaultColour, 100);

            SText.FadeColour(_sColour, 100);
            base.OnHoverLost(e);
        }
    }

    protected override bool OnClick(ClickEvent e)
    {
        if (HandleInput)
        {
            // Completes any running hover tweens on the button and its children, so the flash
            // starts from a settled colour.
            FinishTransforms(true);
            _box.FlashColour(Colour4.White, 100);
            // OnClickEvent must be set; it is invoked without a null check.
            OnClickEvent();
            return base.OnClick(e);
        }

        return false;
    }
}
