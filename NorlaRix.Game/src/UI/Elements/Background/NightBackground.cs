/*
 * Draws a layered night-scene backdrop that fills its area, shifts its layers with the mouse for
 * parallax, and pulses its glow layers to the current beatmap. Load builds eight textured layers
 * and three path-following particle engines inside one large container, plus a corner watermark
 * and two burst emitters outside it. Each Update scales the container to cover the drawable and
 * offsets layers by mouse position. When the beatmap-background setting is on, it also shows
 * particles, fires bursts when fever starts, and sets glow opacity from fever sections or the
 * current beat. Fever and BPM lists are reloaded only when the map hash changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Particles;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Background;

public partial class NightBackground : Container
{
    private string RootFolder { get; } = "Backgrounds/Night";
    /// <summary>
    /// Layer textures in draw order; every entry but the last is drawn inside Field, and the last
    /// becomes a fixed corner sprite outside it.
    /// </summary>
    private List<string> Assets { get; } = new(9)
    {
        "0-background.png",
        "1-screenEffects-ov.png",
        "2-trianglesGrid.png",
        "3-DeltaGlow.png",
        "4-Delta.png",
        "5-PrimaryTrackGlow.png",
        "6-TertiaryTrackGlow.png",
        "7-track.png",
        "8-watermark.png"
    };

    /// <summary>
    /// Per-layer parallax strength: layer i moves by (depth + 1) thousandths of the mouse's
    /// distance from the field centre, so 0 barely moves and 20 moves 21 times as far. The eight
    /// entries cover the eight Field layers.
    /// </summary>
    private List<byte> ParallaxDepth { get; } = new(9)
    {
        0,
        2,
        5,
        6,
        6,
        20,
        20,
        20
    };

    private List<Sprite> Sprites { get; } = new(9);

    /// <summary>
    /// Virtual canvas holding the layered scene; Update rescales it every frame to cover the
    /// drawable.
    /// </summary>
    private BufferedContainer Field { get; } = new()
    {
        Size = new Vector2(4962, 2969),
        Anchor = Anchor.Centre,
        Origin = Anchor.Centre,
    };

    [Resolved]
    private TextureStore Textures { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    private InputManager Input { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    /// <summary>
    /// Hash of the map whose fever and BPM lists are loaded; empty means no map, which skips all
    /// beat-driven glow.
    /// </summary>
    private string MapMD5 { get; set; } = string.Empty;

    private List<Fever> Fevers { get; set; }

    private List<BPMChange> Bpms { get; set; }

    private ParticleEngine ParticlesTop { get; set; }
    private ParticleEngine ParticlesBottom1 { get; set; }
    private ParticleEngine ParticlesBottom2 { get; set; }

    private ParticleEngine BurstLeft { get; set; }
    private ParticleEngine BurstRight { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Stops one short of the end so the last asset is left for the corner sprite; decreasing
        // Depth stacks later layers above earlier ones.
        for (int i = 0; i < Assets.Count - 1; i++)
        {
            var sprite = new Sprite
            {
                Size = Field.Size * 1.1f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Texture = Textures.Get($"{RootFolder}/{Assets[i]}"),
                Depth = 0 - i
            };

            Field.Add(sprite);
            Sprites.Add(sprite);
        }

        Sprites[1].Alpha = 0.39f;
        Sprites[2].Blending = BlendingParameters.Additive;
        Sprites[5].Alpha = 0.71f;

        // Added outside Field so it is neither zoomed nor moved by parallax, and pinned 5 units in
        // from the bottom-right corner.
        AddInternal(new Sprite
        {
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            Width = 200,
            Height = 66,
            Depth = 0 - Assets.Count,
            Texture = Textures.Get($"{RootFolder}/{Assets.Last()}"),
            Blending = BlendingParameters.Additive,
            Position = new Vector2(-5),
            Alpha = 1
        });

        // Create paths

        BezierPath pathTop = new BezierPath(new List<Vector2>
        {
            new Vector2(2193.4f, 0f),
            new Vector2(1473, 387) * 1.1f,
            new Vector2(991, 656) * 1.1f,
            new Vector2(391, 781) * 1.1f,
            new Vector2(0, 609) * 1.1f,
        }, 100);

        // Path points are given in Field coordinates and multiplied by 1.1 to match the 1.1-times
        // size of the layers and particle engines.
        var pathBottomLeft = new BezierPath(new List<Vector2>
        {
            new Vector2(0, 2232) * 1.1f,
            new Vector2(656, 1450) * 1.1f,
            new Vector2(1521, 2968) * 1.1f
        }, 100);

        var pathBottomRight = new BezierPath(new List<Vector2>
        {
            new Vector2(2507, 2968) * 1.1f,
            new Vector2(3310, 1700) * 1.1f,
            new Vector2(4098, 3700) * 1.1f,
            new Vector2(4962, 1900) * 1.1f
        }, 100);

        // Depth -50 puts the particles above every layer in Field; AlwaysPresent keeps them
        // updating while Update holds their alpha at 0.
        Field.Add(ParticlesTop = new ParticleEngine(pathTop, 50, 1, true, () => GenerateSprite(50))
        {
            AlwaysPresent = true,
            Depth = -50,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Size = Field.Size * 1.1f
        });

        Field.Add(ParticlesBottom1 = new ParticleEngine(pathBottomLeft, 50, 1, true, () => GenerateSprite(50))
        {
            AlwaysPresent = true,
            Depth = -50,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Size = Field.Size * 1.1f
        });

        Field.Add(ParticlesBottom2 = new ParticleEngine(pathBottomRight, 50, 1, true, () => GenerateSprite(50))
        {
            AlwaysPresent = true,
            Depth = -50,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Size = Field.Size * 1.1f
        });

        // Burst emitters sit outside Field, 100 units in from the left and right edges, so zoom
        // and parallax do not affect them.
        AddInternal(BurstLeft = new ParticleEngine(() => GenerateSprite(30), 1, 5)
        {
            AlwaysPresent = true,
            Depth = -50,
            X = 100
        });

        AddInternal(BurstRight = new ParticleEngine(() => GenerateSprite(30), 1, 5)
        {
            AlwaysPresent = true,
            Depth = -50,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -100,
        });

        AddInternal(Field);

        // The input manager is looked up only after load completes; until then Update only
        // rescales the field.
        OnLoadComplete += _ =>
        {
            Input = GetContainingInputManager();
        };
    }

    /// <summary>
    /// Returns an additive triangle with random size, colour and rotation. The size factor runs
    /// from 0.3 up to just under 1, so size 50 gives 15 to nearly 50.
    /// </summary>
    private Drawable GenerateSprite(int size)
    {
        var triangle = new EquilateralTriangle
        {
            Size = new Vector2((0.3f + GameBase.RNG.NextSingle() * 0.7f) * size),
            Colour = new[] { GameColors.Secondary, GameColors.Primary, GameColors.Tertiary }[GameBase.RNG.Next(0, 3)].Darken(0.8f),
            Rotation = GameBase.RNG.Next(360),
            Blending = BlendingParameters.Additive
        };

        return triangle;
    }

    /// <summary>
    /// Fever state from the previous frame, so bursts fire only on the frame when fever begins.
    /// </summary>
    private bool _wasFever;

    protected override void Update()
    {
        // Taking the larger ratio makes the field cover the whole area and crops the overflow. At
        // 1920 by 1080 the ratios are about 0.387 and 0.364, so the zoom is 0.387.
        float wRatio = DrawWidth / Field.Size.X;
        float hRatio = DrawHeight / Field.Size.Y;
        float requiredZoom = Math.Max(wRatio, hRatio);

        Field.Scale = new Vector2(requiredZoom);


        if (Input == null)
            return;

        // Mouse position in Field space; its offset from the field centre drives the parallax.
        var pos = Field.ToLocalSpace(Input.CurrentState.Mouse.Position);

        var halfSize = Field.DrawSize / 2;

        for (int i = 0; i < Sprites.Count; i++)
        {
            if (i < ParallaxDepth.Count)
            {
                var distance = ParallaxDepth[i] + 1;
                // Example: a pointer 1000 units right of centre on a depth-20 layer gives an X
                // offset of 1000 × 21 × 0.001 = 21, which is then clamped to a tenth of the draw
                // size.
                var offset = (pos - halfSize) * distance * 0.001f;

                offset = new Vector2(Math.Clamp(offset.X, -DrawWidth * 0.1f, DrawWidth * 0.1f), Math.Clamp(offset.Y, -DrawHeight * 0.1f, DrawHeight * 0.1f));

                Sprites[i].Position = offset;
            }
        }

        foreach (var engine in new[] { ParticlesTop, ParticlesBottom1, ParticlesBottom2 })
        {
            if (engine != null)
            {
                // 21 equals a depth-20 layer's factor, so the particles move together with the
                // three track layers.
                const float distance = 21;
                var offset = (pos - halfSize) * distance * 0.001f;
                engine.Position = new Vector2(Math.Clamp(offset.X, -DrawWidth * 0.1f, DrawWidth * 0.1f), Math.Clamp(offset.Y, -DrawHeight * 0.1f, DrawHeight * 0.1f));
            }
        }

        // Baseline opacity is reset every frame; the fever and beat logic below overrides chosen
        // glows for the current frame only.
        Sprites[3].Alpha = 0.7f;
        Sprites[5].Alpha = 0.7f;
        Sprites[6].Alpha = 0.7f;

        ParticlesTop.Alpha = 0;
        ParticlesBottom1.Alpha = 0;
        ParticlesBottom2.Alpha = 0;

        // With the setting off, the particles stay hidden and the glows stay at the baseline.
        if (!GameConfigManager.Get<bool>(MainSettings.BeatmapBackground))
            return;

        ParticlesTop.Alpha = 1;
        ParticlesBottom1.Alpha = 1;
        ParticlesBottom2.Alpha = 1;

        // Rising edge of fever: both emitters burst once, with parameters that differ only in
        // angle (60 and 120).
        if (!_wasFever && AudioManager.IsFever)
        {
            var parameters = new ParticleEngine.BurstParameters
            {
                Position = new Vector2(0, 0),
                Angle = 60,
                Duration = TimeSpan.FromSeconds(2),
                Intensity = 5,
                Distance = 500,
                Roughness = 50,
                Persistence = 1000,
            };

            BurstLeft.Burst(parameters);

            parameters = new ParticleEngine.BurstParameters
            {
                Position = new Vector2(0, 0),
                Angle = 120,
                Duration = TimeSpan.FromSeconds(2),
                Intensity = 5,
                Distance = 500,
                Roughness = 50,
                Persistence = 1000,
            };

            BurstRight.Burst(parameters);
        }

        _wasFever = AudioManager.IsFever;

        // Fever and BPM lists are rebuilt only when the difficulty's hash differs from the stored
        // one. A map with a null hash leaves no stored hash, so the beat glow below is skipped.
        if (MapManager.CurrentDiff == null)
            MapMD5 = string.Empty;
        else if ((MapManager.CurrentDiff.BeatmapMD5 ?? string.Empty) != MapMD5)
        {
            Fevers = MapManager.CurrentDiff.GetFevers().ToList();
            Bpms = MapManager.CurrentDiff.GetBPMChanges().ToList();
            MapMD5 = MapManager.CurrentDiff.BeatmapMD5;
        }

        if (string.IsNullOrEmpty(MapMD5))
            return;

        // Latest fever entry found for the floored audio time; while its State is true, all three
        // glows pulse together and the beat pattern is skipped.
        var feverState = Fevers.FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioManager.AudioTime));

        if (feverState?.State ?? false)
        {
            // Opacity is 1 minus 0.3 times the eased advancement: an eased value of 0 gives 1, and
            // a value of 1 gives 0.7.
            Sprites[3].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);
            Sprites[5].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);
            Sprites[6].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);

            return;
        }

        var bpm = Bpms.FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioManager.AudioTime));

        if (bpm == null)
            return;

        var bpmOffset = AudioManager.CurrentBPMOffset;
        var bpmLength = AudioManager.BpmLength;

        // Beat index within the divisor: at time 3000 with offset 500, length 500 and divisor 4,
        // floor(5) % 4 = 1. Before the offset the index is negative, and an odd negative index
        // matches no case below.
        int tick = (int)Math.Floor((AudioManager.AudioTime - bpmOffset) / bpmLength) % bpm.BeatDivisor;

        // Beat 0 of each group pulses the delta glow layer.
        if (tick == 0)
        {
            Sprites[3].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);

            return;
        }

        // The remaining beats alternate: odd beats pulse the primary track glow and even beats
        // pulse the tertiary track glow.
        switch (tick % 2)
        {
            case 0:
                Sprites[6].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);

                break;

            case 1:
                Sprites[5].Alpha = (float)(1.0f - MathUtils.GetEasedValue(Easing.Out, AudioManager.GetAdvancement()) * 0.3f);

                break;
        }
    }
}
