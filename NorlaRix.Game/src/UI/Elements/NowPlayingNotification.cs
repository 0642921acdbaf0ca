/*
 * Shows a panel that slides in at the bottom-right, announces the current song over its blurred
 * background, then slides out and removes itself. Its contents are read from
 * GameBase.Instance.Context when it loads, so the current set and difficulty must be set by then.
 */
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;




namespace NorlaRix.Game.UI.Elements;

internal class NowPlayingNotification : Container
{
    internal NowPlayingNotification()
    {
        Masking = true;
        Anchor = Anchor.BottomRight;
        Origin = Anchor.BottomRight;
        Y = -20;
        // The panel is 600 wide and anchored and originated at the bottom-right, so X = 600 puts
        // its left edge on the parent's right edge and it starts fully hidden.
        X = 600;
        Size = new Vector2(600, 150);
        BorderColour = Colour4.White;
        BorderThickness = 4;
        CornerRadius = 20;
    }

    [BackgroundDependencyLoader]
    void Load(TextureStore textures)
    {
        Children = new Drawable[]
        {
            new Box
            {
                // Depth 1 keeps this black fill behind the depth-0 children, so the 0.6-alpha
                // background image above it is darkened.
                Colour = Colour4.Black,
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
            },
            new BufferedContainer
            {
                Masking = true,
                RelativeSizeAxes = Axes.Both,
                Children = new []
                {
                    new Sprite
                    {
                        // The image fills and crops to the panel; its container blurs it with
                        // sigma 5 only when GameBase.Shaders is true.
                        RelativeSizeAxes = Axes.Both,
                        FillMode = FillMode.Fill,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Texture = textures.Get(GameBase.Instance.Context.CurrentDiff.BackgroundPath),
                    }
                },
                Alpha = 0.6f,
                BlurSigma = GameBase.Shaders ? Vector2.One * 5 : Vector2.Zero
            },
            new SpriteText
            {
                Text = "Now Playing",
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Colour = Colour4.Orange,
                Font = new("Varela",30),
                Depth = 0,
                Y = 10
            },
            new SpriteText
            {
                Text = GameBase.Instance.Context.CurrentSet.Artist,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Font = new("Varela", 40),
                Depth = 0,
                Y = 50,
                MaxWidth = 590
            },
            new SpriteText
            {
                Text = GameBase.Instance.Context.CurrentSet.Title,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Font = new("Varela", 40),
                Depth = 0,
                Y = 90,
                MaxWidth = 590
            },
        };

    }

    protected override void LoadComplete()
    {
        // The panel fades in over 500 ms while sliding from X 600 to X -20, which leaves a
        // 20-pixel margin from the right edge.
        Alpha = 0;
        this.FadeIn(500, Easing.Out);
        this.MoveTo(new Vector2(-20, -20), 500, Easing.Out);
        // The delay counts from load, so the panel stays fully shown for about 2500 ms after its
        // entrance.
        Scheduler.AddDelayed(() => {
            this.MoveTo(new Vector2(600, -20), 500, Easing.Out);
            this.FadeOut(500, Easing.Out);
            // Expire ends the lifetime when the running transforms finish, so the panel is removed
            // only after its exit animation.
            Expire();
                
        }, 3000);

            
        base.LoadComplete();
    }
}
