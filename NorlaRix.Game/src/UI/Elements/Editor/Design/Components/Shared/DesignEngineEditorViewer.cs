/*
 * Shows an editor preview of a beatmap design, letterboxed to 16:9. Depth values stack the layers
 * from back to front: a black backdrop, a faint blurred full-size copy of the background sprite, a
 * fitted sprite, the background design engine, a fixed 1920x1080 "player" space holding two
 * circular scenery bars, and the foreground design engine. SetDesign replaces both engines, hands
 * the design's lighting keyframes to the processor and rebuilds the sprites through ReloadSprite.
 * Each frame, Update resizes the fitted layers and, when keyframes exist, applies the keyframe
 * state at the shared audio time to the bars.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Enums.Editor.Design;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;

public partial class DesignEngineEditorViewer : Container
{
    /// <summary>
    /// Bound copy of the shaders setting. It stays null until the first ReloadSprite call, and that
    /// null check is what makes the subscription happen only once.
    /// </summary>
    private Bindable<bool> _shadersEnabled;
    /// <summary>
    /// Virtual 1920x1080 space scaled to fill the viewer, so the bar positions below are in those
    /// units. The Scenery layer toggle fades this whole container.
    /// </summary>
    private DrawSizePreservingFillContainer _player;

    public BindableDouble AudioTime { get; }

    /// <summary>
    /// Remembered visibility for each layer. SetDesign reads it when it builds new engines, so a
    /// hidden layer stays hidden after the design changes.
    /// </summary>
    private Dictionary<DesignViewerLayer, bool> Layers { get; } = new()
    {
        { DesignViewerLayer.Background, true },
        { DesignViewerLayer.Foreground, true },
        { DesignViewerLayer.Scenery, true },
    };

    /// <summary>
    /// Masking clips the parts of the 2000-unit bars that reach far outside the view.
    /// </summary>
    public DesignEngineEditorViewer(BindableDouble audioTime)
    {
        AudioTime = audioTime;
        Masking = true;
    }

    public DesignEngine Foreground { get; set; }
    public DesignEngine Background { get; set; }
    public List<DesignKeyframe> Keyframes { get; set; } = [];

    private Container UpperBar { get; set; }
    private Container LowerBar { get; set; }
    private Box DarkenBox { get; set; }
    private BufferedContainer LargeScreenSpriteBackground { get; set; }
    private Container SpriteBackground { get; set; }

    [Resolved]
    private BackgroundManager BackgroundManager { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    [Resolved]
    private TextureStore Textures { get; set; }

    /// <summary>
    /// Maps each scenery transformation type to a handler that receives this viewer and the current
    /// keyframe value. Colour and thickness clamp the value to 0..1 before interpolating.
    /// </summary>
    private DesignKeyframeProcessor<DesignEngineEditorViewer> TransformationsActions { get; } =
        new()
        {
            {
                DesignableTransformationType.SceneryBorderColor,
                (screen, val) =>
                {
                    // A value of 0 gives the base colour and 1 gives it lightened by 0.5. Values
                    // above 1 stay at the lightened colour.
                    screen.UpperBar.BorderColour =
                        MathUtils.Lerp(
                            GameColors.Tertiary,
                            GameColors.Tertiary.Lighten(0.5f),
                            Math.Clamp((float)val, 0, 1)
                        );
                    screen.LowerBar.BorderColour =
                        MathUtils.Lerp(
                            GameColors.Primary,
                            GameColors.Primary.Lighten(0.5f),
                            Math.Clamp((float)val, 0, 1)
                        );
                }
            },
            {
                DesignableTransformationType.SceneryBorderRadius,
                (screen, value) =>
                {
                    // Thickness runs from 3 to 10. For example, a value of 0.5 gives Lerp(3, 10,
                    // 0.5) = 6.5.
                    screen.UpperBar.BorderThickness =
                        MathUtils.Lerp(3f, 10, Math.Clamp((float)value, 0, 1));
                    screen.LowerBar.BorderThickness =
                        MathUtils.Lerp(3f, 10, Math.Clamp((float)value, 0, 1));
                }
            },
            {
                DesignableTransformationType.SceneryGlow,
                (screen, value) =>
                {
                    // Glow is not clamped: a value of 1 gives an edge-effect alpha of 0.3.
                    // Duration 0 applies it immediately, because it is re-applied every frame.
                    screen.UpperBar.FadeEdgeEffectTo((float)value * 0.3f, 0);
                    screen.LowerBar.FadeEdgeEffectTo((float)value * 0.3f, 0);
                }
            },
        };

    /// <summary>
    /// Lower depth draws in front. The black box at 3 sits behind the blurred sprite at 2 and the
    /// fitted sprite at 1.5, with the player at 0.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.Black,
                Depth = 3,
            }
        );

        // Builds the sprite layers here, in Load, because they need the resolved
        // BackgroundManager, config and texture store.
        ReloadSprite();

        AddInternal(
            _player = new DrawSizePreservingFillContainer
            {
                TargetDrawSize = new Vector2(1920, 1080),
                Depth = 0,
                RelativeSizeAxes = Axes.Both,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,

                Child = new Box
                {
                    Colour = Colour4.Black,
                    Alpha = 0.8f,
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both,
                },
            }
        );

        // Lower bar: a 2000x2000 circle whose bottom sits 1600 below the bottom edge. Its top is
        // therefore at 1080 + 1600 - 2000 = 680, so a 400-unit arc shows above the bottom.
        _player.Add(
            LowerBar = new CircularContainer
            {
                Masking = true,
                BorderThickness = 3,
                BorderColour = GameColors.Primary,
                Children =
                [
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = Colour4.Black,
                        Alpha = 0.4f,
                    },
                    new Box
                    {
                        RelativeSizeAxes = Axes.Y,
                        Width = 5,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Colour = GameColors.Primary,
                    },
                ],
                Size = new Vector2(2000),
                Origin = Anchor.BottomCentre,
                Anchor = Anchor.BottomCentre,
                Y = 1600,
                Depth = 0,
                EdgeEffect = new EdgeEffectParameters
                {
                    Colour = GameColors.Primary,
                    Type = EdgeEffectType.Glow,
                    Hollow = true,
                    Radius = 50,
                },
            }
        );

        // Upper bar mirrors the lower one. Its top is 1600 above the top edge, so its lower 400
        // units show at the top of the view.
        _player.Add(
            UpperBar = new CircularContainer
            {
                Masking = true,
                BorderThickness = 3,
                BorderColour = GameColors.Tertiary,
                Children =
                [
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = Colour4.Black,
                        Alpha = 0.4f,
                    },
                    new Box
                    {
                        RelativeSizeAxes = Axes.Y,
                        Width = 5,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Colour = GameColors.Tertiary,
                    },
                ],
                Size = new Vector2(2000),
                Origin = Anchor.TopCentre,
                Anchor = Anchor.TopCentre,
                Y = -1600,
                Depth = 1,
                EdgeEffect = new EdgeEffectParameters
                {
                    Colour = GameColors.Tertiary,
                    Type = EdgeEffectType.Glow,
                    Hollow = true,
                    Radius = 50,
                },
            }
        );

        // Glow starts invisible. Only SceneryGlow keyframes bring it up.
        UpperBar.FadeEdgeEffectTo(0.0f, 0);
        LowerBar.FadeEdgeEffectTo(0.0f, 0);
    }

    /// <summary>
    /// Rebuilds both sprite containers from the current background sprite, falling back to the
    /// default static background. The old ones are expired first, so repeated calls replace them
    /// instead of stacking copies.
    /// </summary>
    public void ReloadSprite()
    {
        LargeScreenSpriteBackground?.Expire();
        LargeScreenSpriteBackground = new BufferedContainer
        {
            Child = new Sprite
            {
                Texture = BackgroundManager.Sprite?.Texture ?? Textures.Get(AssetsConstants.DefaultStaticBackground),
                FillMode = FillMode.Fill,
                Size = new Vector2(1f),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                RelativeSizeAxes = Axes.Both,
            },
            RelativeSizeAxes = Axes.Both,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth = 2f,
            Alpha = 0.2f,
        };

        // The 1920x1080 size is only a starting value; Update overwrites it with the fitted 16:9
        // size.
        SpriteBackground?.Expire();
        SpriteBackground = new Container
        {
            Masking = true,
            Height = 1080,
            Width = 1920,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth = 1.5f,
            Child = new Sprite
            {
                Texture = BackgroundManager.Sprite?.Texture ?? Textures.Get(AssetsConstants.DefaultStaticBackground),
                RelativeSizeAxes = Axes.Both,
                Size = new Vector2(1f),
                FillMode = FillMode.Fill,
            },
        };

        // Fetched as this viewer's own bound copy and subscribed once, on the first call. TriggerChange
        // then applies the current setting to this copy's handler alone, so a fresh container starts
        // with the right blur.
        if (_shadersEnabled == null)
        {
            _shadersEnabled = GameConfigManager.GetBindable<bool>(MainSettings.Shaders).GetBoundCopy();
            _shadersEnabled.ValueChanged += (@event) =>
            {
                // The handler reads the field, so it always blurs the most recently built
                // container. Blur is 20 with shaders on and 0 with them off, over 100 ms.
                LargeScreenSpriteBackground.BlurTo(new Vector2(@event.NewValue ? 20 : 0f), 100);
            };
        }

        _shadersEnabled.TriggerChange();

        AddInternal(LargeScreenSpriteBackground);
        AddInternal(SpriteBackground);

        // With no design loaded, only the viewer's own sprite layers exist.
        if (Background == null)
            return;

        // The background engine gets its own sprite copy, so the background image also shows
        // inside that engine.
        Background.DirectAdd(
            new Container
            {
                Masking = true,
                Height = 1080,
                Width = 1920,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Depth = 1.5f,
                Child = new Sprite
                {
                    Texture = BackgroundManager.Sprite?.Texture ?? Textures.Get(AssetsConstants.DefaultStaticBackground),
                    RelativeSizeAxes = Axes.Both,
                    Size = new Vector2(1f),
                    FillMode = FillMode.Fill,
                },
            }
        );
    }

    /// <summary>
    /// Expires the old engines before building new ones. Keyframes are handed to the processor
    /// before the null check, so passing null also clears the animation.
    /// </summary>
    public void SetDesign(BeatmapDesign value)
    {
        Foreground?.Expire();
        Background?.Expire();

        Keyframes = value?.LightingKeyframes ?? [];

        TransformationsActions.SetKeyFrames(Keyframes);

        // A null design leaves no new engines and skips the sprite reload.
        if (value == null)
            return;

        // Each engine gets a value made from the shared AudioTime through CreateLooseBound. Its
        // starting Alpha comes from the remembered Layers state rather than always being visible.
        Foreground = new DesignEngine(value, DesignLayer.Foreground)
        {
            AudioTime = AudioTime.CreateLooseBound(),
            Width = 1920,
            Height = 1080,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            RelativeSizeAxes = Axes.None,
            Depth = -1,
            Alpha = Layers[DesignViewerLayer.Foreground] ? 1 : 0,
        };

        AddInternal(Foreground);

        Background = new DesignEngine(value, DesignLayer.Background)
        {
            AudioTime = AudioTime.CreateLooseBound(),
            Width = 1920,
            Height = 1080,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            RelativeSizeAxes = Axes.None,
            Depth = 1,
            Alpha = Layers[DesignViewerLayer.Background] ? 1 : 0,
        };

        AddInternal(Background);
        // Runs after Background is assigned, so the sprite copy is added to the new engine.
        ReloadSprite();
    }

    /// <summary>
    /// The dictionary is written before the switch, so later SetDesign calls honour the choice even
    /// when no engine exists yet. Null-conditional fades make toggling safe before a design is
    /// loaded.
    /// </summary>
    public void SetLayerVisibility(DesignViewerLayer layer, bool visible)
    {
        Layers[layer] = visible;

        switch (layer)
        {
            case DesignViewerLayer.Background:
                Background?.FadeTo(visible ? 1 : 0, 100);
                break;
            case DesignViewerLayer.Scenery:
                _player?.FadeTo(visible ? 1 : 0, 100);
                break;
            case DesignViewerLayer.Foreground:
                Foreground?.FadeTo(visible ? 1 : 0, 100);
                break;
            default:
                // An unlisted layer value throws, but by then it has already been stored in
                // Layers.
                throw new ArgumentOutOfRangeException(nameof(layer), layer, null);
        }
    }

    /// <summary>
    /// Replaces the processor's keyframes with the scenery element's own. This does not change the
    /// Keyframes list that Update checks.
    /// </summary>
    public void SetFrames(SceneryDesignElement scenery)
    {
        TransformationsActions.SetKeyFrames(scenery.Keyframes);
    }

    /// <summary>
    /// Fits the largest 16:9 box into the draw size. For example, 2000x900 has a ratio of 2.22,
    /// above 1.78, so height is 900 and width is 1600. A size of 1280x1024 takes the else branch,
    /// giving width 1280 and height 720.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        float height;
        float width;

        if (DrawWidth / DrawHeight > 16f / 9f)
        {
            height = DrawHeight;
            width = DrawHeight * 16f / 9f;
        }
        else
        {
            height = DrawWidth / 16f * 9;
            width = DrawWidth;
        }

        if (Background != null)
        {
            Background.Height = height;
            Background.Width = width;
        }

        if (Foreground != null)
        {
            Foreground.Height = height;
            Foreground.Width = width;
        }

        if (SpriteBackground != null)
        {
            SpriteBackground.Height = height;
            SpriteBackground.Width = width;
        }

        // Runs the processor only while the list set by SetDesign is non-empty. It applies the
        // handlers' state for the current audio time.
        if (Keyframes.Count > 0)
        {
            TransformationsActions.ComputeStateFor(this, AudioTime.Value);
        }
    }

    /// <summary>
    /// Forwards to both engines when they exist; with no design loaded it does nothing.
    /// </summary>
    public void InvalidateDesign()
    {
        Foreground?.InvalidateDesign();
        Background?.InvalidateDesign();
    }
}
