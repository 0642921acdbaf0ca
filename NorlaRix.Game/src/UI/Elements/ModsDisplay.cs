/*
 * Shows a row of sheared badges, one per mod in a combined mod value, each labelled with that
 * mod's capitals from ModManager. Narrow mode draws wider, dark, translucent badges with coloured
 * text. Normal mode draws square coloured badges with black text, and also builds a tooltip
 * listing the mod names and the combined score multiplier. Every size is derived from Height
 * during load, so Height must be set before the element loads. The container's width is then
 * computed from the number of badges drawn.
 */
using System;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements
{
    public class ModsDisplay : Container, IHasTooltip
    {
        private readonly Mods[] _mods;
        private readonly bool _narrow;
        /// <summary>
        /// The combined value is kept alongside the split list because the score multiplier is
        /// computed from it.
        /// </summary>
        private readonly Mods _rawMods;

        public ModsDisplay(Mods mods, bool narrow = false)
        {
            _mods = ModManager.ListMods(_rawMods = mods);
            _narrow = narrow;
        }

        public LocalisableString? TooltipText { get; private set; }
        public LocalisableString? TooltipDesc { get; private set; }

        public Drawable CustomTooltip => null;

        [BackgroundDependencyLoader]
        private void Load()
        {
            int ind = 0;
            // The gap between badges is 10 units in normal mode; narrow badges touch.
            float margin = _narrow ? 0 : 10;

            foreach (var mod in _mods)
            {
                if (_narrow)
                {
                    // A narrow badge is 1.5·Height wide with shear 1, and its text is sheared by
                    // -1 so the letters stand upright. A depth of -ind puts each later badge above
                    // the one before where the sheared edges overlap.
                    AddInternal(new Container
                    {
                        Masking = true,
                        CornerRadius = Height * 0.15f,
                        Size = new Vector2(Height * 1.5f, Height),
                        Shear = new Vector2(1, 0),
                        X = ind * (Height * 1.5f + margin),
                        Depth = 0 - ind,
                        Children = new Drawable[]
                        {
                            new Box
                            {
                                Colour = Colour4.Black.Opacity(0.3f),
                                RelativeSizeAxes = Axes.Both,
                            },
                            new SpriteText
                            {
                                Shear = new Vector2(-1, 0),
                                Text = ModManager.GetCapitals(mod),
                                Font = new FontUsage(size: Height * 0.6f),
                                Anchor = Anchor.Centre,
                                Origin = Anchor.Centre,
                                Colour = ModManager.GetModColour(mod),
                                Y = Height * 0.05f,
                                X = 2.5f
                            }
                        }
                    });
                    ind += 1;
                    // Narrow badges never set tooltip text.
                    continue;
                }

                // Rebuilt from the whole list on every normal-mode pass, so the result is the same
                // whichever badge runs last; with no mods it stays null.
                TooltipText = "";
                foreach (Mods m in _mods)
                {
                    TooltipText += Enum.GetName(typeof(Mods), m) + " + ";
                }

                // For mods A and B the loop gives "A + B + "; Trim drops the final space and
                // TrimEnd removes the '+', leaving "A + B ".
                TooltipText = TooltipText.ToString().Trim().TrimEnd('+');
                // The combined multiplier is shown with two decimals, so 1.1 reads x1.10.
                TooltipDesc =
                    $"{ModStrings.ScoreMultiplier} : x{ModManager.GetMultiplierCombined(_rawMods):0.00}";

                // A square badge of side Height with shear 0.4; the text's -0.45 shear nearly
                // cancels it, so the letters stand almost upright.
                AddInternal(new Container
                {
                    Masking = true,
                    CornerRadius = Height * 0.05f,

                    Size = new Vector2(Height),
                    Shear = new Vector2(0.4f, 0),
                    X = ind * (Height + margin),
                    Depth = 0 - ind,
                    Children = new Drawable[]
                    {
                        new Box
                        {
                            Colour = ModManager.GetModColour(mod),
                            RelativeSizeAxes = Axes.Both,
                        },
                        new SpriteText
                        {
                            Shear = new Vector2(-0.45f, 0),
                            Text = ModManager.GetCapitals(mod),
                            Font = new FontUsage(size: Height * 0.6f),
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                            Colour = Colour4.Black,
                            Y = Height * 0.05f
                        }
                    }
                });
                ind += 1;
            }

            // N badges and N-1 gaps, plus 0.4·Height for the shear overhang; three badges of
            // Height 30 with margin 10 give 3·40 - 10 + 12 = 122. Narrow badges are 1.5·Height
            // wide with a shear of 1, so their overhang is Height.
            float badgeWidth = _narrow ? Height * 1.5f : Height;
            Width = ind * (badgeWidth + margin) - margin + (_narrow ? 1f : 0.4f) * Height;
        }

        /// <summary>
        /// Only normal-mode displays claim hover; narrow ones return false, so the hover passes on
        /// to drawables beneath.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
            return !_narrow;
        }
    }
}
