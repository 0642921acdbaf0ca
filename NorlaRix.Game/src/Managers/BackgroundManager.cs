/*
 * Draws the screen backdrop as a masked buffered container that stacks a procedural
 * NightBackground, an image Sprite and, when bound, a Video. SwitchBackground cross-fades from the
 * current sprite to a newly loaded image, or falls back to the night background when the path is
 * unusable. BindVideo overlays a video read from NativeStorage and turns off parallax through
 * GameBase.Parralax, and UnBindVideo reverses both. Each frame, Update eases the sprite's position
 * and scale toward a cursor-driven parallax target on desktop, and resets them otherwise.
 */
using System;
using System.IO;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.Background;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Configuration.Tracking;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Video;
using osu.Framework.Input;
using osu.Framework.Platform;
using osu.Framework.Utils;
using osuTK;

namespace NorlaRix.Game.Managers;
#nullable disable

/// <summary>
/// Manager class to handle the multiple backgrounds shown during gameplay.
/// </summary>
public partial class BackgroundManager : BufferedContainer
{
    /// <summary>
    /// Window in ms against which one frame's elapsed time is eased; longer frames are clamped to
    /// it.
    /// </summary>
    private const float PARALLAX_DURATION = 100f;
    /// <summary>How much should the background move with cursor position?</summary>
    public const float PARALLAX_AMOUNT = 2e-2f; // 2%

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }

    [Resolved]
    private NativeStorage NativeStorage { get; set; }

    /// <summary>
    /// Set in LoadComplete and read by Update for the mouse position.
    /// </summary>
    private InputManager _input;
    private TextureStore _texManager;

    public BackgroundManager()
    {
        Origin     = Anchor.Centre;
        Anchor     = Anchor.Centre;
        RelativeSizeAxes = Axes.Both;
        AlwaysPresent = true;
        Masking       = true;
    }

    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        _texManager = textures;
        // Both layers start transparent, so nothing shows until SwitchBackground or
        // SetDefaultBackground runs.
        Sprite = new Sprite
        {
            RelativeSizeAxes = Axes.Both,
            FillMode = FillMode.Fill,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Texture = textures.Get("background.png"),

            Alpha = 0f,
            Depth = -1,
        };

        DefaultBackground = new NightBackground
        {
            RelativeSizeAxes = Axes.Both,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Alpha = 0f,
        };

        Children = [Sprite, DefaultBackground];
    }

    protected override void LoadComplete()
    {
        base.LoadComplete();
        _input = GetContainingInputManager();
    }

    public void SetDefaultBackground(int fadingTime = 500)
    {
        Sprite?.FadeOut(fadingTime).Expire();

        DefaultBackground.Show();
        // AlwaysPresent keeps the night background updating; SwitchBackground clears it once a new
        // image has faded in.
        DefaultBackground.AlwaysPresent = true;
    }

    private NightBackground DefaultBackground { get; set; }

    public void SwitchBackground(string path = null, int fadingTime = 500)
    {
        Schedule(() =>
            {
                var oldSprite = Sprite;

                // A null, empty or nonexistent path falls back to the night background and leaves
                // no sprite for parallax to move.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    SetDefaultBackground(fadingTime);
                    Sprite = null;
                    return;
                }

                // Reselecting the image already shown swaps instantly instead of cross-fading.
                if (oldSprite?.Texture != null && oldSprite.Texture.AssetName == path) fadingTime = 0;

                // Oversized to 110% so parallax shifting has margin at the edges.
                var newBG = new Sprite
                {
                    RelativeSizeAxes = Axes.Both,
                    Size             = new Vector2(1.1f),
                    FillMode         = FillMode.Fill,
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.Centre,
                };

                // The swap waits for the texture load and then runs back on the update thread: the
                // old sprite fades out and expires, the new one fades in, and when that fade ends
                // the night background is hidden.
                newBG.LoadAsyncSprite(_texManager, path).ContinueWith(s => Schedule(delegate
                    {
                        oldSprite?.FadeOut(fadingTime).Then().Expire();

                        newBG.FadeInFromZero(fadingTime).Then()
                           .Schedule(delegate
                                {
                                    DefaultBackground.Hide();
                                    DefaultBackground.AlwaysPresent = false;
                                }
                            );

                        Add(newBG);
                    }
                ));

                // Assigned before loading finishes, so Update already applies parallax to the new
                // sprite.
                Sprite = newBG;
            }
        );
    }

    public Sprite Sprite { get; set; }
    public bool   VideoBinded { get; private set; }
    public bool   VideoLoaded => VideoBinded && Video.IsLoaded;
    public Video  Video { get; set; }

    public void BindVideo(string path)
    {
        // Ignored for an empty path, an already bound video, or when the BeatmapBackground setting
        // is off.
        if (string.IsNullOrEmpty(path) || VideoBinded || !GameConfigManager.Get<bool>(MainSettings.BeatmapBackground)) return;

        var stream = NativeStorage.GetStream(path);
        // A missing or empty stream is disposed and reported as a red five-second message, and
        // nothing is bound.
        if (stream == null || stream.Length == 0)
        {
            stream?.Dispose();
            Overlays.ShowMessage(MapManagerStrings.LoadVideoError, Colour4.Red, 5000, null, NotificationSource.System);
            return;
        }

        // Parallax stays off while a video is bound; UnBindVideo turns it back on.
        GameBase.Parralax = false;

        var vid = new Video(stream)
        {
            RelativeSizeAxes = Axes.Both,
            FillMode         = FillMode.Fill,
            Anchor           = Anchor.Centre,
            Origin           = Anchor.Centre,
            Size             = Vector2.One,
            Alpha            = 0f,
        };

        Video                      =  vid;
        Video.OnLoadComplete       += a =>
        {
            // A video replaced or unbound before it finished loading does not fade itself in.
            if (Video != vid) return;
            using (vid.BeginAbsoluteSequence(0, true))
            {
                // Syncs playback to this container's clock time, deferred to the scheduler.
                Schedule(() => { vid.PlaybackPosition = Time.Current; });
                vid.FadeIn(500);
            }
        };
        VideoBinded                =  true;

        Schedule(delegate
            {
                // Adding to the tree is deferred to the scheduler; the video starts at alpha 0 and
                // only its load handler fades it in.
                AddInternal(vid);
                Sprite?.FadeOut(300);
                Video?.FadeOut(300);
            }
        );
    }

    public void UnBindVideo()
    {
        if (!VideoBinded) return;

        // The video fades out and expires while the image fades back in.
        Video?.FadeOut(300).Then().Expire();
        Sprite?.FadeIn(300);
        GameBase.Parralax        = true;
        VideoBinded = false;
        Video                    = null;
    }

    protected override void Update()
    {
        base.Update();

        // Parallax runs only on desktop and only while GameBase.Parralax is on, which BindVideo
        // clears.
        if (GameBase.Parralax && PlatformProvider.Platform == Enums.Platform.Desktop)
        {
            var offset = Vector2.Zero;
            if (_input.CurrentState.Mouse != null)
            {
                // Compute target background position based on cursor position.
                var origin      = DrawSize / 2;
                var cursorDelta = ToLocalSpace(_input.CurrentState.Mouse.Position) - origin;
                // Damp maps each axis to 1 - 0.999^|d| with the sign kept: 100 px gives about
                // 0.095, 1000 px about 0.632.
                cursorDelta.X = (float)(Math.Sign(cursorDelta.X) * Interpolation.Damp(0, 1, 0.999f, Math.Abs(cursorDelta.X)));
                cursorDelta.Y = (float)(Math.Sign(cursorDelta.Y) * Interpolation.Damp(0, 1, 0.999f, Math.Abs(cursorDelta.Y)));
                // Scaled by half the draw size and the 2% amount: on a 1920-wide view, 1000 px
                // right of centre gives 0.632 * 960 * 0.02 ≈ 12 px.
                offset        = cursorDelta * origin * PARALLAX_AMOUNT;
            }

            // Clamping keeps a long frame from easing past a full PARALLAX_DURATION step.
            var elapsed = Math.Clamp(Clock.ElapsedFrameTime, 0, PARALLAX_DURATION);
            if (Sprite == null) return;
            // Each frame eases from the current position toward the target over the elapsed slice,
            // so the sprite follows the cursor smoothly.
            Sprite.Position = Interpolation.ValueAt(elapsed, Sprite.Position, offset, 0, PARALLAX_DURATION, Easing.OutQuint);
            // Scale eases toward 1.02 over a 1000 ms window, so it settles more slowly than
            // position.
            Sprite.Scale    = Interpolation.ValueAt(elapsed, Sprite.Scale,  new Vector2(1f + Math.Abs(PARALLAX_AMOUNT)), 0, 1000, Easing.OutQuint);
        }
        else
        {
            // Off desktop or with parallax off, the sprite snaps back to neutral position and
            // scale.
            if (Sprite == null) return;
            Sprite.Position = Vector2.Zero;
            Sprite.Scale    = Vector2.One;
        }

    }
}
