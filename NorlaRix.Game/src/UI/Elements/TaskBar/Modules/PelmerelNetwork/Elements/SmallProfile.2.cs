/*
 * Builds a fixed 400 by 150 card for one user, showing the avatar, name, an optional rank or bot
 * tag, an online-status pill, a relationship pill, the activity and details text, and a dimmed
 * background image. The layout is built in load. The pills along Y=60 are placed in a chain: each
 * pill waits for its text or icon to finish loading so that its auto-sized width is known, then
 * places the next pill 10 units to its right. After the card loads, the avatar and background
 * textures are fetched asynchronously, and a cancellation source cancelled in Dispose ties those
 * fetches to the card's lifetime. Their results are applied through Schedule.
 */
using System;
using System.IO;
using System.Threading;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.elements;

public class SmallProfile : Container
{
    public long UserID { get; init; }
    public string AvatarUrl { get; init; }

    public string Username { get; init; }
    public Sprite Avatar { get; set; }

    public SpriteText UsernameSprite { get; set; }
    public Container StatusContainer { get; set; }
    public UserStatus Status { get; init; }
    public string StatusMessage { get; init; } = "";
    public string StatusDetails { get; init; } = "";
    public UserRank Rank { get; init; }
    public Container RankContainer { get; set; }
    public SpriteText StatusMessageSprite { get; set; }
    public SpriteText StatusDetailsSprite { get; set; }

    /// <summary>
    /// Defaults to Unknown, which makes setRelationship ask the server before deciding whether to
    /// draw a relationship pill.
    /// </summary>
    public UserRelationship Relationship { get; set; } = UserRelationship.Unknown;

    /// <summary>
    /// When true, image loading starts after a random delay between 1 and 200 milliseconds drawn
    /// from GameBase.RNG, instead of right after load.
    /// </summary>
    public bool DelayedChange { get; init; } = false;

    /// <summary>
    /// Cancelled in Dispose so that texture fetches started in loadImages are abandoned once the
    /// card is disposed.
    /// </summary>
    private CancellationTokenSource onDispose = new();

    /// <summary>
    /// Copies the display fields from a User. The parameterless constructor below relies on object
    /// initializers instead, which the init-only properties allow.
    /// </summary>
    public SmallProfile(User user)
    {
        AvatarUrl = user.AvatarUrl;
        Username = user.Username;
        Status = user.Status;
        StatusMessage = user.Activity;
        StatusDetails = user.Details;
        Rank = user.Rank;
        UserID = user.ID;
        Relationship = user.RelationShip;
    }

    public SmallProfile()
    {
    }

    [BackgroundDependencyLoader]
    private void load(TextureStore textureStore)
    {
        Height = 150;
        Masking = true;
        CornerRadius = 20;
        Width = 400;
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });
        // A thin 3-unit bar at Y=50 sits between the username above and the pill row at Y=60.
        AddInternal(new BlockingBox
        {
            Masking = true,
            Height = 3,
            CornerRadius = 1.5f,
            X = 150,
            Y = 50,
            Width = 235,
            Colour = GameColors.Secondary
        });
        AddInternal(UsernameSprite = new SpriteText
        {
            Text = Username,
            X = 150,
            Y = 15,
            Font = new FontUsage("Varela", 35)
        });

        // Names of 13 or more characters are cut to 11 characters plus "...", so a 12-character
        // name is shown whole. For example, a 14-character name shows its first 11 characters and
        // the ellipsis.
        if (Username.Length > 12)
        {
            UsernameSprite.Text = Username[..11] + "...";
        }

        // These defaults mean a rank not listed below produces no tag, because the tag is added
        // only when ranktext is non-empty.
        var rankbg = Colour4.White;
        var ranktext = "";

        switch (Rank)
        {
            case UserRank.Banned:
                rankbg = new Colour4(0x63, 0x1A, 0x1A, 255);
                ranktext = "Banned";
                break;
            case UserRank.Restricted:
                rankbg = new Colour4(0x63, 0x1A, 0x1A, 255);
                ranktext = "Restricted";
                break;
            case UserRank.Moderator:
                rankbg = GameColors.Tertiary;
                ranktext = "Mod";
                break;
            case UserRank.Admin:
                rankbg = GameColors.Primary;
                ranktext = "Admin";
                break;
        }

        // IDs at or above 2,000,000,000,000,000 are tagged "Bot". This overrides any rank tag
        // chosen by the switch above.
        if (UserID is >= 2000000000000000)
        {
            rankbg = GameColors.Tertiary;
            ranktext = "Bot";
        }

        // With a tag, placing the status pill waits until tagText has loaded so that cont.Width
        // reflects the auto-sized text. For example, an 80-wide tag puts the status pill at 150 +
        // 80 + 10 = 240. Without a tag, the status pill starts at 150.
        if (!string.IsNullOrEmpty(ranktext))
        {
            SpriteText tagText;
            var tag = new CircularContainer
            {
                AutoSizeAxes = Axes.X,
                Masking = true,
                Height = 25,
                X = 150,
                Y = 60,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1,
                        Colour = rankbg
                    },
                    tagText = new SpriteText
                    {
                        Text = ranktext,
                        Font = new FontUsage("Varela", 20),
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                        Margin = new MarginPadding
                        {
                            Left = 12.5f,
                            Right = 12.5f
                        },
                        Depth = -1
                    }
                }
            };
            var cont = tag;
            AddInternal(cont);
            tagText.OnLoadComplete += _ => setOnlineStatus(150 + cont.Width + 10);
        }
        else
        {
            setOnlineStatus(150);
        }

        // Null activity or details become empty strings, so the Length checks and slicing below
        // work on any input.
        var a = StatusMessage ?? "";
        var b = StatusDetails ?? "";
        AddInternal(StatusMessageSprite = new SpriteText
        {
            Text = a,
            X = 150,
            Y = 90,
            Font = new FontUsage("Varela", 25)
        });
        // Same truncation rule as the username: more than 17 characters are shown as the first 16
        // plus "...".
        if (a.Length > 17)
        {
            StatusMessageSprite.Text = a[..16] + "...";
        }

        AddInternal(StatusDetailsSprite = new SpriteText
        {
            Text = b,
            X = 150,
            Y = 115,
            Font = new FontUsage("Varela", 20)
        });
        // Details longer than 22 characters are shown as the first 21 plus "...".
        if (b.Length > 22)
        {
            StatusDetailsSprite.Text = b[..21] + "...";
        }

        // The avatar frame starts fully transparent. loadImages reaches it through Avatar.Parent
        // and fades it in once a texture has been set.
        AddInternal(new Container
        {
            Masking = true,
            CornerRadius = 15,
            Depth = -1,
            Size = new Vector2(120),
            X = 15,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Alpha = 0,
            Child = Avatar = new Sprite
            {
                Size = Vector2.One,
                RelativeSizeAxes = Axes.Both,
                FillMode = FillMode.Fill
            }
        });
        // Image loading waits for load completion, so the Avatar sprite and the Scheduler are
        // ready before any texture is assigned.
        OnLoadComplete += _ =>
        {
            if (DelayedChange)
                Scheduler.AddDelayed(() => loadImages(), GameBase.RNG.Next(1, 200));
            else
                loadImages();
        };
    }

    protected override void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            onDispose.Cancel();
        }

        base.Dispose(isDisposing);
    }

    private void loadImages()
    {
        // The default avatar name is fetched synchronously from the texture store. Any other URL
        // goes through GetAsync with the dispose token.
        if (AvatarUrl == "defaultAvatar.png")
        {
            Avatar.Texture = GameBase.Instance.Textures.Get("defaultAvatar.png");
            Avatar.Parent!.FadeIn(300);
        }
        else
            GameBase.Instance.Textures.GetAsync(AvatarUrl, onDispose.Token).ContinueWith(s =>
            {
                // The continuation can run off the update thread, so the texture assignment and
                // fade are moved onto it with Schedule.
                if (IsDisposed) return;
                Schedule(() =>
                {
                    // Reading s.Result rethrows a failed or cancelled fetch as AggregateException.
                    // The catch sets the default avatar only if no texture is set yet, then still
                    // fades the frame in. A null result also falls back to the default avatar.
                    try
                    {
                        Avatar.Texture =
                            s.Result ?? GameBase.Instance.Textures.Get("defaultAvatar.png");

                        Avatar.Parent!.FadeIn(300);
                    }
                    catch (AggregateException)
                    {
                        if (Avatar.Texture is null)
                            Avatar.Texture = GameBase.Instance.Textures.Get("defaultAvatar.png");

                        Avatar.Parent!.FadeIn(300);
                    }
                });
            });
        // The background texture path is built from General.Gateway, "b" and the user ID. The
        // resulting layer sits at depth 0.9, between the base box at depth 1 and the content in
        // front, and an 80% black box over the image dims it.
        GameBase.Instance.Textures.GetAsync(Path.Combine(General.Gateway, "b", UserID.ToString()), onDispose.Token)
            .ContinueWith(s =>
            {
                var tex = s.Result;
                Schedule(() =>
                {
                    if (IsDisposed) return;
                    Container background;
                    AddInternal(background = new Container()
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 0.9f,
                        Alpha = 0,
                        Children = new Drawable[]
                        {
                            new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Colour4.Black,
                                Alpha = 0.8f,
                                Depth = -1
                            },
                            new Sprite
                            {
                                Texture = tex,
                                Depth = 1,
                                Size = Vector2.One,
                                RelativeSizeAxes = Axes.Both,
                                FillMode = FillMode.Fill,
                                Anchor = Anchor.Centre,
                                Origin = Anchor.Centre
                            }
                        }
                    });
                    background.FadeIn(300);
                });
            });
    }

    /// <summary>
    /// Maps Status to a pill colour and label. Offline, Invisible and any other value fall to the
    /// default arm, giving "Offline" in the offline colour.
    /// </summary>
    private void setOnlineStatus(float offset)
    {
        var color = Status switch
        {
            UserStatus.Online => GameColors.OnlineColor.Darken(1f),
            UserStatus.DND => GameColors.DndColor,
            UserStatus.AFK => GameColors.AfkColor,
            _ => GameColors.OfflineColor
        };

        var text = Status switch
        {
            UserStatus.Online => "Online",
            UserStatus.DND => "Occupied",
            UserStatus.AFK => "Away",
            _ => "Offline"
        };

        // Every status except Invisible gets a 5-unit card border, but only Online, DND and AFK
        // set its colour in this switch.
        if (Status != UserStatus.Invisible)
        {
            BorderThickness = 5f;
            switch (Status)
            {
                case UserStatus.Online:
                    BorderColour = GameColors.OnlineColor;
                    break;
                case UserStatus.DND:
                    BorderColour = GameColors.DndColor;
                    break;
                case UserStatus.AFK:
                    BorderColour = GameColors.AfkColor;
                    break;
            }
        }

        SpriteText statusText;
        var OnlineStatus = new CircularContainer
        {
            AutoSizeAxes = Axes.X,
            Masking = true,
            Height = 25,
            X = offset,
            Y = 60,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = color
                },
                statusText = new SpriteText
                {
                    Text = text,
                    Font = new FontUsage("Varela", 20),
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Margin = new MarginPadding
                    {
                        Left = 12.5f,
                        Right = 12.5f
                    },
                    Depth = -1
                }
            }
        };
        var cont = OnlineStatus;
        AddInternal(cont);
        // Continues the pill chain: the relationship pill is placed 10 units after this pill's
        // measured width, once statusText has loaded.
        statusText.OnLoadComplete += _ => setRelationship(offset + cont.Width + 10);
    }

    private async void setRelationship(float offset)
    {
        // An Unknown relationship triggers a server lookup, and its result is stored in
        // Relationship. An Unknown result falls into the default case below, which returns, so no
        // icon is shown.
        if (Relationship == UserRelationship.Unknown)
            Relationship = await GameBase.Instance.SoltevikClient.GetUserRelationship(
                await GameBase.Instance.SoltevikClient.GetUser(UserID, 1000), 100);

        // Only Friend, Followed and Following produce a pill. Followed and Following share the
        // single-user icon and differ only in colour.
        IconUsage icon;
        Colour4 col;
        switch (Relationship)
        {
            case UserRelationship.Friend:
                icon = FontAwesome.Solid.UserFriends;
                col = GameColors.FriendsColor;
                break;
            case UserRelationship.Followed:
                icon = FontAwesome.Solid.User;
                col = GameColors.FollowedColor;
                break;
            case UserRelationship.Following:
                icon = FontAwesome.Solid.User;
                col = GameColors.FollowingColor;
                break;
            default:
                return;
        }

        // The await above may resume off the update thread, so the pill is built and added inside
        // Schedule.
        Schedule(() =>
        {
            var sic = new SpriteIcon
            {
                Icon = icon,
                Size = new Vector2(12.5f),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Depth = -1,
                Margin = new MarginPadding
                {
                    Left = 6.25f,
                    Right = 6.25f
                }
            };
            // This pill holds only the icon with 6.25-unit side margins, and its Depth of -1 draws
            // it in front of the other children.
            var OnlineStatus = new CircularContainer
            {
                AutoSizeAxes = Axes.X,
                Masking = true,
                Height = 25,
                X = offset,
                Depth = -1,
                Y = 60,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1,
                        Colour = col
                    },
                    sic
                }
            };
            var cont = OnlineStatus;
            AddInternal(cont);
        });
    }
}
