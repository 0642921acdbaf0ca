/*
 * Restyles the framework's HSV colour picker with a project background colour, padding and
 * vertical spacing. It swaps in two custom parts through the picker's factory methods. One is a
 * hollow rounded outline as the hue slider nub. The other is a saturation/value marker drawn as a
 * small triangle filled with the picked colour, set over a larger triangle in the inverted colour,
 * so the marker stays visible over any colour.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.UserInterface;
using osuTK;
using osuTK.Graphics;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using NorlaRix.Game.UI.Shapes;

namespace NorlaRix.Game.UI.Elements.Shared
{
    public partial class DeltaHSVColourPicker : HSVColourPicker
    {
        /// <summary>
        /// Initializes a new <see cref="DeltaHSVColourPicker"/>.
        /// </summary>
        public DeltaHSVColourPicker()
        {
            // Background and Content belong to the base picker and are restyled here rather than
            // replaced.
            Background.Colour = GameColors.Foreground1;
            Content.Padding = new MarginPadding(20);
            Content.Spacing = new Vector2(0, 10);
        }

        /// <summary>
        /// The base picker calls these factory overrides to build its hue and saturation/value
        /// parts.
        /// </summary>
        protected override HueSelector CreateHueSelector() => new DeltaHueSelector();

        protected override SaturationValueSelector CreateSaturationValueSelector() => new BasicSaturationValueSelector();

        public partial class DeltaHueSelector : HueSelector
        {
            protected override Drawable CreateSliderNub() => new BasicHueSelectorNub();
        }

        public partial class BasicHueSelectorNub : CompositeDrawable
        {
            public BasicHueSelectorNub()
            {
                // Height 1.2 is relative to the slider's height, so the nub overhangs it by 10%
                // above and below. The transparent box is kept AlwaysPresent so the container
                // still lays out and draws. Only the 4-unit white border shows, which leaves a
                // hollow outline.
                var c = new CircularContainer
                {
                    RelativeSizeAxes = Axes.Y,
                    Width = 8,
                    Height = 1.2f,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Child = new Box { RelativeSizeAxes = Axes.Both, Alpha = 0f, AlwaysPresent = true },
                    Masking = true,
                    BorderColour = Colour4.White.Opacity(0.9f),
                    BorderThickness = 4
                };

                InternalChild = c;
            }
        }

        public partial class BasicSaturationValueSelector : SaturationValueSelector
        {
            protected override Marker CreateMarker() => new DeltaMarker();

            private partial class DeltaMarker : Marker
            {
                private readonly Shapes.QuadrilaterSprite _colourPreview;
                private readonly Shapes.QuadrilaterSprite _bordercolourPreview;

                public DeltaMarker()
                {

                    // Both bottom corners are the same point (0.5, 1), so the quad has three
                    // distinct corners: a triangle pointing down to its bottom middle.
                    _colourPreview = new Shapes.QuadrilaterSprite(new Quad(
                        /* topLeft = */ Vector2.Zero,
                        /* topRight = */ new Vector2(1f, 0f),
                        /* bottomLeft = */ new Vector2(0.5f, 1f),
                        /* bottomRight = */ new Vector2(0.5f, 1f)
                    ))
                    {
                        // At 10 units this triangle sits inside the 15-unit outer one. The Y = -1
                        // nudge shifts it slightly upward within that rim.
                        Size = new Vector2(10),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Y = -1f
                    };

                    _bordercolourPreview = new Shapes.QuadrilaterSprite(new Quad(
                        /* topLeft = */ Vector2.Zero,
                        /* topRight = */ new Vector2(1f, 0f),
                        /* bottomLeft = */ new Vector2(0.5f, 1f),
                        /* bottomRight = */ new Vector2(0.5f, 1f)
                    ))
                    {
                        Size = new Vector2(15),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Depth = 1
                    };

                    AddInternal(_colourPreview);
                    AddInternal(_bordercolourPreview);
                }

                protected override void LoadComplete()
                {
                    base.LoadComplete();
                    // Passing true runs the callback at once, so the marker is coloured on load
                    // and not only after the first change.
                    Current.BindValueChanged(_ =>
                    {
                        UpdatePreview();
                    }, true);
                }

                private void UpdatePreview()
                {
                    _colourPreview.Colour = Current.Value;
                    // Each channel is inverted. For example, a picked colour of (0.2, 0.6, 1.0)
                    // gives a rim of (0.8, 0.4, 0.0). Alpha is forced to 1 so the rim stays opaque
                    // even when the picked colour is translucent.
                    _bordercolourPreview.Colour = new Colour4(1f - Current.Value.R, 1f - Current.Value.G, 1f - Current.Value.B, 1f);
                }
            }
        }
    }
}
