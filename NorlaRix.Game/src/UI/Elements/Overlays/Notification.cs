/*
 * Renders a toast card that slides in from the right and shows a sender title, an icon or avatar,
 * and wrapped text. It then removes itself from OverlayManager.Notifications after a set time or
 * when clicked. The chat constructor fixes the source to Chat and stores the user, whose avatar is
 * loaded in place of a source icon. The parent must be an OverlayManager, because both the timed
 * dismissal and Abort cast Parent to it. The _active flag lets only the first of these two paths
 * run the removal.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Logging;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Overlays;

public partial class Notification : Container
{
    public event Action OnReady;
    public Colour4 OriginColour { get; set; }
    public LocalisableString Text { get; set; }
    public Container TextHolder { get; private set; }
    public Box Bg { get; private set; }
    public NotificationSource Source { get; set; }

    public string Channel { get; set; }
    public User User { get; set; }
    public Action OnClickEvent { get; set; } = null;

    /// <summary>
    /// Delay in milliseconds, passed to Scheduler.AddDelayed, before the card dismisses itself.
    /// </summary>
    private readonly float _duration;

    public Notification(NotificationSource source, LocalisableString text, float duration, Colour4 colour, Action action)
    {
        Origin = Anchor.TopRight;
        Anchor = Anchor.TopRight;

        // The height of 70 is overridden by the Y auto sizing set at the end of the constructor.
        Size = new Vector2(500, 70);
        Position = new Vector2(100, 20);
        Alpha = 0;
        Depth = -1;

        _duration = duration;
        Text = text;
        OriginColour = colour;
        // AlwaysPresent keeps the card counted as present while its Alpha is still zero before the
        // fade-in.
        AlwaysPresent = true;

        OnClickEvent = action;

        Source = source;
        AutoSizeAxes = Axes.Y;
    }

    public Notification(User user, LocalisableString text, float duration, Colour4 colour, Action action)
    {
        Origin = Anchor.TopRight;
        Anchor = Anchor.TopRight;

        Size = new Vector2(500, 70);
        Position = new Vector2(100, 20);
        Alpha = 0;
        Depth = -1;

        _duration = duration;
        Text = text;
        OriginColour = colour;
        AlwaysPresent = true;

        OnClickEvent = action;

        Source = NotificationSource.Chat;
        AutoSizeAxes = Axes.Y;

        User = user;
    }


    private TextFlowContainer _sText;


    [BackgroundDependencyLoader]
    private void Load(TextureStore store)
    {
        _sText = new TextFlowContainer(t => t.Font = new FontUsage("Varela", 25))
        {
            Text = Text,
            Anchor = Anchor.TopLeft,
            Origin = Anchor.TopLeft,
            Padding = new MarginPadding
            {
                Top = 10,
                Bottom = 10,
                Left = 30,
                Right = 10
            },
            Depth = -1,
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y
        };

        // Text sits at depth -1, above the background box and the 20-wide colour strip at depth 1,
        // since a lower depth draws in front.
        AddInternal(TextHolder = new Container()
        {
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Y = 30,
            Masking = true,
            CornerRadius = 10,
            EdgeEffect = new EdgeEffectParameters()
            {
                Radius = 20,
                Colour = Colour4.Black.Opacity(0.3f),
                Type = EdgeEffectType.Shadow
            },
            Children = new Drawable[]
            {
                _sText,
                Bg = new Box
                {
                    Colour = GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1
                },
                new Box
                {
                    Colour = this.OriginColour,
                    RelativeSizeAxes = Axes.Y,
                    Depth = 1,
                    Width = 20
                }
            }
        });
        Container c;
        // Square icon slot to the left of the title, overlapping the top of the text card, which
        // starts at Y 30.
        AddInternal(c = new Container
        {
            Size = new Vector2(40),
            X = 30,
            Masking = true,
            CornerRadius = 5,
            Child = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1
            },
        });

        if (Source == NotificationSource.Chat && User != null)
        {
            Sprite k;
            c.Add(k = new Sprite()
            {
                RelativeSizeAxes = Axes.Both,
                FillMode = FillMode.Fill,
                Depth = -1,
                Size = new Vector2(1)
            });

            // The avatar loads asynchronously with a default fallback. The task's result is an
            // action that Schedule runs on this drawable's update thread.
            k.LoadAsyncSprite(store, ApiUris.UserAvatar(User.ID), AssetsConstants.DefaultAvatar, 100)
                .ContinueWith(s => Schedule(s.Result));
        }

        else
        {
            var d = GetIcon(Source);
            d.RelativeSizeAxes = Axes.Both;
            d.Depth = -1;
            d.Anchor = Anchor.Centre;
            d.Origin = Anchor.Centre;
            d.Size = new Vector2(0.7f);
            c.Add(d);
        }


        // The title is "Name (Channel)" for a chat with a channel, so user A in channel general
        // gives "A (general)". It is just the name when Channel is empty, and the enum name of
        // Source otherwise.
        AddInternal(new SpriteText
        {
            Font = new FontUsage("Varela", 30),
            Y = 20,
            Origin = Anchor.CentreLeft,
            X = 80,
            Text = Source == NotificationSource.Chat && User != null
                ? !string.IsNullOrEmpty(Channel)
                    ? User.Name + $" ({Channel})"
                    : User.Name
                : Enum.GetName(typeof(NotificationSource), Source)
        });

        OnLoadComplete += (a) =>
        {
            // Slides from the constructor X of 100 to -20 while fading in, both over 300 ms.
            this.MoveToX(-20, 300, Easing.Out);
            this.FadeInFromZero(300);

            Scheduler.AddDelayed(() =>
            {
                // Skips dismissal if Abort already ran, so the card is not removed twice.
                if (_active)
                {
                    _active = false;
                    AlwaysPresent = false;
                    this.MoveToX(200, 300, Easing.Out);
                    this.FadeOut(300);
                    ((OverlayManager)Parent).Notifications.Remove(this);
                    Expire();
                }
            }, _duration);

            // OnReady fires once the card has finished loading, after the dismissal timer is
            // scheduled.
            OnReady?.Invoke();
        };
    }

    protected override bool OnHover(HoverEvent e)
    {
        // Hover tints only the Bg box, and the colour strip beside it keeps OriginColour.
        Bg.FadeColour(GameColors.Foreground2, 100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        Bg.FadeColour(GameColors.Background, 100);
    }

    protected override bool OnClick(ClickEvent e)
    {
        OnClickEvent?.Invoke();
        // The click action runs before the card is removed and expired.
        Abort();
        return true;
    }

    private bool _active = true;

    internal void Abort()
    {
        if (_active)
        {
            _active = false;
            // ClearTransforms cancels any running slide-in or fade, so the exit animation starts
            // from the current position.
            ClearTransforms();
            this.MoveToX(133, 300, Easing.Out);
            this.FadeOut(300);
            ((OverlayManager)Parent).Notifications.Remove(this);
            Expire();
        }
    }

    public static SpriteIcon GetIcon(NotificationSource source)
    {
        // Sources without their own icon fall back to a question mark.
        var icon = source switch
        {
            NotificationSource.System => FontAwesome.Solid.Cog,
            NotificationSource.Server => FontAwesome.Solid.Server,
            NotificationSource.Updater => FontAwesome.Solid.Download,
            NotificationSource.Chat => FontAwesome.Solid.Comment,
            NotificationSource.Network => FontAwesome.Solid.NetworkWired,
            NotificationSource.SDK => FontAwesome.Solid.CodeBranch,
            _ => FontAwesome.Solid.Question
        };

        return new SpriteIcon()
        {
            Icon = icon,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
        };
    }
}
