/*
 * A compact slanted button: a rounded box in the given colour, sheared by -0.4, with black text.
 * On hover the box fades to white and a sample plays. Clicking makes the button jump to 1.2 times
 * its size, tweens it back and runs Action. With HandleInput cleared, hover and click are ignored.
 */
using System;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements;

public partial class UISmallButton : Container, IHasTooltip, ITabbableDrawable
{
    private readonly Colour4 _sColour;


    /// <summary>
    /// The size given at construction, which each click restores after the pop effect.
    /// </summary>
    private readonly Vector2 _sSize;

    private readonly LocalisableString _text;

    private Box _box;
    private Container _container;
    private Sample _hoverSample;
    protected internal string FontFamily;
    protected internal float SFontSize;

    public UISmallButton(LocalisableString text, Vector2 position, Vector2 size, Colour4 colour, Action action,
        Anchor anchor, Anchor origin)
    {
        Origin = origin;
        Anchor = anchor;
        Size = size;
        _sSize = size;
        _sColour = colour;
        Action = action;
        _text = text;
        // The font size starts equal to the button height. Load and the post-load fit both read
        // this field.
        SFontSize = Size.Y;
        FontFamily = "TimeBurner";
        Position = position;
    }

    public Action Action { get; set; }
    public SpriteText SText { get; set; }

    public bool HandleInput { get; set; } = true;

    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable CustomTooltip { get; set; } = null;

    public ITabbableDrawable NextTab { get; set; }

    [BackgroundDependencyLoader]
    private void Load(AudioManager audio)
    {
        _hoverSample = audio.Samples.Get("button-hover.wav");
        _box = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Colour = _sColour
        };
        _container = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Masking = true,
            Children = new Drawable[]
            {
                _box
            },
            Shear = new Vector2(-0.4f, 0),
            CornerRadius = 10
        };
        Children = new Drawable[]
        {
            _container,

            SText = new SpriteText
            {
                Text = _text,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Font = new FontUsage(FontFamily, SFontSize),
                Colour = Colour4.Black,
                X = Height * 0.2f
            }
        };

        // After load, text wider than the width minus 20 has its font scaled down by the ratio.
        // For example, a width of 100 with text 100 wide gives 0.8 of the size.
        OnLoadComplete += s =>
        {
            if (SText.Width > Width - 20)
                SText.Font =
                    new FontUsage(FontFamily, SFontSize * ((Width - 20) / SText.Width));
        };
    }

    protected override bool OnHover(HoverEvent e)
    {
        if (HandleInput)
        {
            // Colour is tweened by property name, with the target given as a ColourInfo.
            _box.TransformTo("Colour", (ColourInfo)Colour4.White, 100, Easing.Out);
            _hoverSample.Play();
            return base.OnHover(e);
        }

        return false;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        if (HandleInput)
        {
            // Fades back to the construction colour over 300 ms, slower than the 100 ms fade on
            // hover.
            _box.TransformTo("Colour", (ColourInfo)_sColour, 300, Easing.InOutCubic);
            base.OnHoverLost(e);
        }
    }

    protected override bool OnClick(ClickEvent e)
    {
        if (!HandleInput) return false;
        // The size jumps at once to 1.2 times the original, for example from 100x40 to 120x48, and
        // then eases back over 300 ms. Because it restarts from the stored size, repeated clicks
        // never grow the button further.
        Size = _sSize * 1.2f;
        TransformTo("Size", _sSize, 300, Easing.Out);
        // Action must be non-null; it is called without a check.
        Action();
        return base.OnClick(e);
    }
}
