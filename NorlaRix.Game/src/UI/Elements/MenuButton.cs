/*
 * Builds a sheared, bordered menu button whose border and text use the constructor's colour at
 * rest. Load places a masked border container around a translucent box with centred text, and
 * hooks a step that shrinks the font after loading if the text is too wide. Hover turns the border
 * and text white, widens the button by 10 and shifts it left by 5. Losing hover animates back to
 * the stored size and colour, and a click flashes the box before calling the action. When
 * HandleInput is false, all three handlers do nothing.
 */
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements;

using osu.Framework;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using System;

public partial class MenuButton : Container, ITabbableDrawable
{
    private readonly Colour4 _sColour;
    private readonly Vector2 _sSize;
    private readonly LocalisableString _text;
    private Box _box = null!;
    private Container _container = null!;
    private Sample _hoverSample = null!;
    public Action OnClickEvent { get; set; }
    public SpriteText SText { get; set; } = null!;
    internal bool HandleInput { get; set; } = true;

    /// <summary>
    /// Load reads this when it builds the text, so a change only takes effect if made before
    /// loading.
    /// </summary>
    internal protected float SFontSize { get; set; }
    internal protected string FontFamily { get; set; }

    public bool EntryPoint { get; set; }

    public MenuButton(LocalisableString text,Vector2 position, Vector2 size, Colour4 colour, Action action,
        Anchor anchor, Anchor origin)
    {
        Origin = origin;
        Anchor = anchor;
        Size = size;
        _sSize = size;
        OriginPosition = position;
        _sColour = colour;
        Shear = new Vector2(-0.45f, 0);
        OnClickEvent = action;
        _text = text;
        SFontSize = 50;
        FontFamily = "Varela";
    }

    public ITabbableDrawable NextTab { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load(AudioManager audio)
    {
        _hoverSample = audio.Samples.Get("button-hover.wav");
        _box = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = new Colour4(0.2f, 0.2f, 0.2f, 0.5f)
        };
        _container = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Masking = true,
            BorderThickness = 5,
            BorderColour = _sColour,
            Child = _box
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
                Colour = _sColour
            }
        };

        OnLoadComplete += load;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        if (!HandleInput)
            return;

        _container.TransformTo("BorderColour", (ColourInfo)_sColour, 100, Easing.Out);
        SText.TransformTo("Colour", (ColourInfo)_sColour, 100, Easing.Out);
        // Restores the size captured in the constructor and a zero position, undoing OnHover's
        // widening and shift.
        this.TransformTo("Size", _sSize, 100, Easing.Out);
        this.TransformTo("Position", Vector2.Zero, 100, Easing.Out);
        base.OnHoverLost(e);
    }

    protected override bool OnHover(HoverEvent e)
    {
        if (!HandleInput)
            return false;

        _container.TransformTo("BorderColour", (ColourInfo)Colour4.White, 100, Easing.Out);
        SText.TransformTo("Colour", (ColourInfo)Colour4.White, 100, Easing.Out);
        // Resets the box to its resting tint, which also cuts short a running click flash.
        _box.TransformTo("Colour", (ColourInfo)new Colour4(0.2f, 0.2f, 0.2f, 0.5f), 100, Easing.Out);

        // Grows the width from the stored size rather than the current one, so repeated hovers
        // never add up.
        this.TransformTo("Size", new Vector2(_sSize.X + 10f, _sSize.Y), 100, Easing.Out);
        this.TransformTo("Position", new Vector2(-5f,0f), 100, Easing.Out);
        
        
        _hoverSample.Play();
        return base.OnHover(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        if (!HandleInput)
            return false;

        BorderColour = Colour4.White;
        // The box jumps to a brighter, more opaque tint, then fades back to its resting tint over
        // 500 ms.
        _box.Colour = new Colour4(0.5f, 0.5f, 0.5f, 0.8f);
        _container.TransformTo("BorderColour", (ColourInfo)Colour4.White, 500, Easing.Out);
        _box.TransformTo("Colour", (ColourInfo)new Colour4(0.2f, 0.2f, 0.2f, 0.5f), 500, Easing.Out);

        OnClickEvent();
        return base.OnClick(e);
    }

    private void load(Drawable s)
    {
        // Shrinks the font in proportion to the overflow and keeps 20 units of margin. For
        // example, a 300-wide button with 350-wide text at size 50 gets 50 × 280 / 350 = 40.
        if (SText.Width > (this.Width - 20f))
        {
            SText.Font = new FontUsage(FontFamily, SFontSize * ((this.Width - 20f) / SText.Width));
        }
    }
}
