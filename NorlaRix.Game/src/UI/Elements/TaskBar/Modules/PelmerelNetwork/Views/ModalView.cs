/*
 * Displays a texture as a centred, animated overlay over its parent, with a dimming backdrop and
 * an optional "open in browser" link below the image. ShowTexture fits a new sprite inside the
 * parent, shrinks it to 90%, records it as the showing texture and fades the view in. HideTexture
 * shrinks and expires that sprite, clears both references and fades the view out, and clicking the
 * backdrop calls it too. While a texture is showing, further ShowTexture calls are ignored, so
 * HideTexture must run before another image can appear.
 */
using NorlaRix.Game.Localisation.Strings.Modules;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;

public partial class ModalView : Container
{
    public Sprite? ShowingSprite { get; private set; }
    public Texture? ShowingTexture { get; private set; }
    public ClickableText OpenUrlLink { get; private set; }

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    public ModalView()
    {
        RelativeSizeAxes = Axes.Both;
        Size = Vector2.One;

        Alpha = 0;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;

        Masking = true;
        // A depth of -1 draws the view in front of sibling drawables left at the default depth of
        // 0.
        Depth = -1;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // At Depth 1 the backdrop sits behind the link and the sprite, which both use Depth 0.
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Size = Vector2.One,
            Colour = Colour4.Black,
            Alpha = 0.7f,
            OnClickEvent = _ => HideTexture(),
            Depth = 1
        });

        AddInternal(OpenUrlLink = new ClickableText
        {
            Text = PelmerelNetworkStrings.OpenInBrowser,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Margin = new MarginPadding(10),
            Colour = Colour4.White,
            Alpha = 0,
            Depth = 0,
            Font = new FontUsage("Varela", 30)
        });
    }

    public void ShowTexture(Texture texture, string? url = null)
    {
        // Returns early when there is no texture, when the view has no parent whose size it can
        // fit against, or while another texture is still showing.
        if (texture == null || Parent == null || ShowingTexture != null)
            return;

        // Determine max size based on Parent dimensions, keeping aspect ratio
        float maxWidth = Parent.DrawSize.X;
        float maxHeight = Parent.DrawSize.Y;
        float textureWidth = texture.Width;
        float textureHeight = texture.Height;

        // Calculate the scale to fit within the Parent
        float scale = 1f;
        // For a 1000×800 parent and a 2000×1000 texture, the width gives 0.5 and the height gives
        // 0.8. The smaller value, 0.5, is kept, and after the 0.9 factor the sprite is 900×450.
        if (textureWidth > maxWidth)
            scale = maxWidth / textureWidth;
        if (textureHeight > maxHeight)
        {
            float tempScale = maxHeight / textureHeight;
            if (tempScale < scale)
                scale = tempScale;
        }

        // This applies even when the texture already fits, so small images also show at 90% of
        // their size.
        scale *= 0.9f;
        // Calculate the final size of the texture
        float scaledWidth = textureWidth * scale;
        float scaledHeight = textureHeight * scale;

        ShowingTexture = texture;
        // The sprite starts at half scale and invisible, and the animations below grow it and fade
        // it in.
        ShowingSprite = new Sprite
        {
            Texture = texture,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            // Set the size to the calculated final scaled size
            Size = new Vector2(scaledWidth, scaledHeight),
            Scale = new Vector2(0.5f),
            Alpha = 0,
            Depth = 0
        };

        bool hasUrl = url != null;
        
        OpenUrlLink.Alpha = hasUrl ? 1 : 0;
        if (hasUrl)
        {
            OpenUrlLink.OnClickEvents = () => GameBase.Open(url!);
            // The sprite is centred, so half its height reaches its bottom edge. A 450-pixel-tall
            // image puts the link at Y 245.
            OpenUrlLink.Y = scaledHeight / 2 + 20f; // 20 pixels margin below the image
        }

        AddInternal(ShowingSprite);
        
        ShowingSprite
            .ScaleTo(1, 500, Easing.OutElastic)
            .FadeIn(500, Easing.OutElastic);
        
        this.FadeIn(300, Easing.Out);
    }

    public void HideTexture()
    {
        if (ShowingSprite == null) return;
        // The sprite stays on screen until the 300 ms shrink ends and is then removed. The
        // references are cleared at once, so ShowTexture can accept a new texture during that
        // time.
        ShowingSprite
            .ScaleTo(0.5f, 300, Easing.Out)
            .Then()
            .Expire();

        ShowingSprite = null;
        ShowingTexture = null;
        
        this.FadeOut(300, Easing.Out);
    }
}
