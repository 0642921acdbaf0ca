/*
 * Draws a sheared "Mods" button with a bordered translucent background and, right of its label, a
 * row of coloured badges for the mods set in GameBase.Mods. Each frame Update hands GameBase.Mods
 * to ReloadMods, which rebuilds the badges only once the button is loaded and the value differs
 * from the last one drawn. Hover and click animate the border, label and background, and a click
 * runs the constructor's action, both skipped when HandleInput is false.
 */
using System;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Utils;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.SongSelection;

public partial class ModsMenuButton : Container
{
    [Resolved]
    private GameBase GameBase { get; set; }

    public Action OnClickEvent { get; set; }
    public SpriteText SText { get; set; }

    public Container Display { get; private set; }

    private readonly Colour4 _sColour;

    public bool HandleInput { get; set; } = true;

    protected internal string FontFamily;

    protected internal float SFontSize;
    private Box _box;

    private Container _container;
    private Sample _hoverSample;

    /// <summary>
    /// The value ReloadMods last drew; starting at Mods.None means a None value at load triggers no
    /// rebuild, leaving Display empty.
    /// </summary>
    private Mods _internalMods;

    public ModsMenuButton(Action onClick, Colour4 colour)
    {
        _sColour = colour;
        Shear = new Vector2(-0.45f,0);
        OnClickEvent = onClick;
        SFontSize = 50;
        FontFamily = "Varela";
        AutoSizeAxes = Axes.X;
        Height = 100;
        _internalMods = Mods.None;
    }

    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager audio)
    {
        _hoverSample = audio.Samples.Get("button-hover.wav");
        _box = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.Black.Opacity(0.5f)
        };
        _container = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Masking = true,
            BorderThickness = 5,
            BorderColour = _sColour,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                _box
            }
        };
        Children = new Drawable[]
        {
            _container,
            SText = new SpriteText
            {
                Text = "Mods",
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 20,
                Font = new FontUsage(FontFamily, SFontSize),
                Colour = _sColour
            },
            // One badge wide; further badges follow to the right of the first.
            Display = new Container
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Size = new Vector2(65, 50)
            }
        };

        // Runs each frame the label updates, keeping Display 10 units past the label's right edge;
        // a label at X 20 that is 120 wide puts Display at X 150.
        SText.OnUpdate += UpdateDisplayPosition;
    }

    public void ReloadMods(Mods mods)
    {
        // The early return stops the per-frame call from Update rebuilding badges every frame, and
        // the load check ensures Display exists before it is cleared.
        if (mods == _internalMods || !IsLoaded)
            return;

        _internalMods = mods;

        Display.Clear();
        int count = 0;
        foreach (var mod in ModManager.ListMods(mods))
        {
            // Each badge is 1.3 times Display's height wide (65 by 50) and right-anchored inside
            // it, so the first covers Display exactly and the nth sits n times 70 further right,
            // leaving 5 units between badges; decreasing Depth draws later badges over earlier
            // ones.
            Display.Add(new Container
            {
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight,
                Masking = true,
                CornerRadius = Display.Height * 0.15f,
                Size = new Vector2(Display.Height * 1.3f, Display.Height),
                X = count * (Display.Height * 1.4f),
                Depth = 0 - count,
                Children = new Drawable[]
                {
                    new Box
                    {
                        Colour = ModManager.GetModColour(mod),
                        RelativeSizeAxes = Axes.Both
                    },
                    new SpriteText
                    {
                        Shear = new Vector2(0.4f,0),
                        Text = ModManager.GetCapitals(mod),
                        Font = new FontUsage("Varela", Display.Height * 0.7f),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Colour = Colour4.Black,
                        Y = (Height * (float)0.01),
                        X = 0
                    }
                }
            });

            count++;
        }
    }

    /// <summary>
    /// When HandleInput is on, fades border and label to white, lightens the background over 100 ms
    /// and plays the hover sound.
    /// </summary>
    protected override bool OnHover(HoverEvent e)
    {
        if (!HandleInput) return false;

        _container.TransformTo(nameof(BorderColour), Colour4.White, 100, Easing.Out);

        SText.TransformTo(nameof(Colour), Colour4.White, 100, Easing.Out);

        _box.TransformTo(nameof(Colour), new Colour4(0.2f, 0.2f, 0.2f, 0.5f), 100, Easing.Out);

        _hoverSample.Play();

        return base.OnHover(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        if (!HandleInput) return false;

        // Flashes the background to a brighter grey, then eases it back over 500 ms to the colour
        // OnHover sets, before running the click action.
        BorderColour = Colour4.White;

        _box.Colour = new Colour4(0.5f, 0.5f, 0.5f, 0.8f);

        _container.TransformTo(nameof(BorderColour), Colour4.White, 500, Easing.Out);

        _box.TransformTo(nameof(Colour), new Colour4(0.2f, 0.2f, 0.2f, 0.5f), 500, Easing.Out);

        OnClickEvent.Invoke();

        return base.OnClick(e);
    }

    private void UpdateDisplayPosition(Drawable a)
    {
        Display.X = SText.X + SText.Width + 10;
    }

    protected override void Update()
    {
        // Polled every frame; ReloadMods returns early unless the value has changed.
        ReloadMods(GameBase.Mods);

        base.Update();
    }
}
