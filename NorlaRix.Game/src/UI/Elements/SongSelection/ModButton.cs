/*
 * Shows one mod as a clickable tile on song selection and reads and toggles that mod's bits in the
 * shared Mods mask on GameBase. Load builds a coloured background with a darker left strip and two
 * sheared labels, seeds the cached flags and applies the matching look. Update then polls the
 * shared mask each frame and reruns a fade method only when its cached flag differs, so changes
 * made elsewhere also show here. A click flips the mod unless an enabled mod marks it
 * incompatible.
 */
using System.Linq;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection;

public class ModButton : Container, IHasTooltip
{
    public LocalisableString Title { get; private set; }

    public Colour4 BoxColour { get; private set; }

    public Mods Mod { get; }

    [Resolved]
    private GameBase GameBase { get; set; }

    private bool _activeCache;
    public bool Active
    {
        // True when any bit of Mod is set in the shared mask, not only when all of them are.
        get => (GameBase.Mods & Mod) != 0;
        private set
        {
            // OR-ing in or masking out only Mod's bits leaves every other enabled mod in the mask
            // untouched.
            if (value)
                GameBase.Mods |= Mod;
            else
                GameBase.Mods &= ~Mod;
        }
    }

    private bool _availableCache;
    /// <summary>
    /// Recomputed on every read: false as soon as any currently enabled mod lists this Mod among
    /// its incompatible mods.
    /// </summary>
    public bool Available => !ModManager.ListMods(GameBase.Mods).Any(s => ModManager.ListMods(ModManager.Incompatible[s]).Any(a => a == Mod));

    public Container Background { get; set; }
    public Container Foreground { get; set; }

    internal ModButton(Mods mod)
    {
        Mod = mod;
    }

    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable CustomTooltip { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        TooltipText = Title = ModManager.GetName(Mod);
        BoxColour = ModManager.GetModColour(Mod);
        TooltipDesc = ModManager.GetDescription(Mod);

        // Seeding the caches here means Update only reacts to changes after load, and the initial
        // look comes from the direct calls at the end.
        _availableCache = Available;
        _activeCache = Active;

        string acronym = ModManager.GetCapitals(Mod);
        string normalTitle = ModManager.GetName(Mod);

        Width = 400;
        Height = 80;

        Background = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Masking = true,
            CornerRadius = 10,
            BorderColour = BoxColour,
            Colour = BoxColour,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                },
                new Box
                {
                    Width = 100,
                    RelativeSizeAxes = Axes.Y,
                    Colour = Colour4.White.Darken(0.5f),
                }
            }
        };

       AddInternal(Background);

        Foreground = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Children = new SpriteText[]
            {
                new SpriteText
                {
                    // With Origin Centre at X 50, the acronym sits centred in the 100-wide darker
                    // strip, and the name starts just after it at X 120.
                    Shear = new Vector2(-0.45f, 0),
                    Text = acronym,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.Centre,
                    X = 50,
                    Font = new FontUsage("Varela", 40, weight: "Bold")
                },
                new SpriteText
                {
                    Shear = new Vector2(-0.45f, 0),
                    Text = normalTitle,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 120,
                    Font = new FontUsage("Varela", 40)
                }
            }
        };

        AddInternal(Foreground);

        // Must come after both containers are assigned, since both fade methods dereference
        // Background and Foreground.
        OnActiveChange();
        OnAvailableChange();
    }

    protected override void Update()
    {
        if (_availableCache != Available)
        {
            OnAvailableChange();
            _availableCache = Available;
        }

        if (_activeCache != Active)
        {
            OnActiveChange();
            _activeCache = Active;
        }

        base.Update();
    }

    protected void OnAvailableChange()
    {
        // Availability drives background colour and text opacity, while activity drives background
        // opacity and text colour, so the two states never overwrite the same property.
        if (Available)
        {
            Background.FadeColour(BoxColour, 100, Easing.Out);
            Foreground.FadeIn(100, Easing.Out);
        }
        else
        {
            Background.FadeColour(GameColors.Foreground5, 100, Easing.Out);
            Foreground.FadeTo(0.5f, 100, Easing.Out);
        }
    }

    protected void OnActiveChange()
    {
        if (Active)
        {
            Background.FadeTo(1f, 100, Easing.Out);
            Foreground.FadeColour(Colour4.Black, 100, Easing.Out);
        }
        else
        {
            Background.FadeTo(0.4f, 100, Easing.Out);
            Foreground.FadeColour(Colour4.White, 100, Easing.Out);
        }
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Returning true even when unavailable still consumes the click, so it does not pass to
        // drawables underneath.
        if(!Available) 
            return true;

        Active = !Active;

        return true;
    }
}
