/*
 * Builds a fixed 400×150 rounded card for one user. The card shows the user's name, a role badge,
 * an online-status badge, two activity lines, an avatar and a dimmed banner background. The
 * constructor sets the size and the avatar URL, and the dependency-loader method builds every
 * child. That method picks a role badge from the first role, then places the status badge after
 * it, either at once or when the role text finishes loading and its width is known. Image textures
 * are only fetched by LoadImages, which Load calls itself for tooltip cards. Disposal cancels a
 * shared token so pending image loads stop.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;

public partial class SmallProfile : Container
{
    public User User { get; }
    [Resolved]
    private TextureStore TextureStore { get; set; }
	
    public string AvatarUrl { get; set; }
    public Sprite Avatar { get; set; }
    public Sprite BGSprite { get; set; }
    public SpriteText UsernameSprite { get; set; }
    public SpriteText StatusMessageSprite { get; set; }
    public SpriteText StatusDetailsSprite { get; set; }

    /// <summary>
    /// Cancelled in Dispose. Its token goes to both image loads and is checked at the start of
    /// LoadImages, so loading stops once the card is disposed.
    /// </summary>
    private readonly CancellationTokenSource _onDispose = new();

    /// <summary>
    /// When true, Load starts image loading itself instead of leaving the sprites empty until
    /// LoadImages is called.
    /// </summary>
    private readonly bool _isToolTip = false;
	
    public SmallProfile(User user, bool isToolTip = false)
    {
        _isToolTip = isToolTip;
        User = user;
        // Only the avatar URL is stored here; the banner URL is built from User.ID inside
        // LoadImages.
        AvatarUrl = ApiUris.UserAvatar(user.ID);
        Height = 150;
        Masking = true;
        CornerRadius = 20;
        Width = 400;
    }
	
    [BackgroundDependencyLoader]
    private void Load() 
    {
        AddInternal(new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });
        
        AddInternal(new BlockingBox()
        {
            Masking = true,
            Height = 3,
            CornerRadius = 1.5f,
            X = 150,
            Y = 50,
            Width = 235,
            Colour = GameColors.Secondary
        });
        
        AddInternal(UsernameSprite = new SpriteText()
        {
            Text = User.Name,
            X = 150,
            Y = 15,
            Font = new FontUsage("Varela", 35)
        });
        
        // Names longer than 12 characters become their first 11 plus "...". A 15-character name
        // shows 11 characters and the ellipsis, while a name of exactly 12 stays whole.
        if (User.Name.Length > 12)
        {
            UsernameSprite.Text = User.Name[..11] + "...";
        }
        
        var color = Colour4.White;
        LocalisableString text = "";
        // Only the first role is examined, and a null role list falls back to
        // RoleConstants.Default. A role not matched by any case leaves text empty, so no role
        // badge is drawn.
        switch (User.Roles?.FirstOrDefault()  ?? RoleConstants.Default)
        {
            // Banned and Restricted use the same dark red fill and differ only in their label.
            case var role when role == RoleConstants.Banned:
                color = new Colour4(99, 26, 26, 255);
                text = Localisation.Strings.Modules.PelmerelNetworkStrings.UserBanned;
                break;
            case var role when role == RoleConstants.Restricted:
                color = new Colour4(99, 26, 26, 255);
                text = Localisation.Strings.Modules.PelmerelNetworkStrings.UserRestricted;
                break;
            case var role when role == RoleConstants.Moderator:
                color =  GameColors.Tertiary;
                text = Localisation.Strings.Modules.PelmerelNetworkStrings.UserMod;
                break;
            case var role when role == RoleConstants.Administrator:
                color =  GameColors.Primary;
                text = Localisation.Strings.Modules.PelmerelNetworkStrings.UserAdmin;
                break;
        }
            
        // With no role label, the status badge takes X 150, the spot the role badge would
        // otherwise start at.
        if (!LocalisableString.IsNullOrEmpty(text))
        {
            CircularContainer cont;
            SpriteText status;
            AddInternal(cont = new CircularContainer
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
                        Colour = color 
                    },
                    status = new SpriteText
                    {
                        Text = text, 
                        Font = new FontUsage("Varela", 20),
                        Margin = new MarginPadding 
                        {
                            Left = 12.5f,
                            Right = 12.5f
                        },
                        Depth = -1,
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                    },
                }
            });
            // The status badge must sit after the role badge, whose auto-sized width is only known
            // once its text has loaded, so placement waits for OnLoadComplete. Its X is 150 plus
            // the role badge width plus a 10 gap; a 90-wide role badge puts the status badge at
            // 250.
            status.OnLoadComplete += _ => SetOnlineStatus(150 + cont.Width + 10);
        }
        else
        {
            SetOnlineStatus(150);
        }

        // Null presence strings become empty, so the length checks and slicing below always have a
        // string to work on.
        var activity = User.Presence.Activity ?? "";
        var details = User.Presence.Details ?? "";
        
        AddInternal(StatusMessageSprite = new SpriteText()
        {
            Text = activity,
            X = 150,
            Y = 90,
            Font = new FontUsage("Varela", 25)
        });

        // Same truncation rule as the name: activity longer than 17 characters keeps 16 plus
        // "...".
        if (activity.Length > 17)
        {
            StatusMessageSprite.Text = activity[..16] + "...";
        }
        
        AddInternal(StatusDetailsSprite = new SpriteText()
        {
            Text = details,
            X = 150,
            Y = 115,
            Font = new FontUsage("Varela", 20)
        });

        // Details longer than 22 characters keep 21 plus "...".
        if (details.Length > 22)
        {
            StatusDetailsSprite.Text = details[..21] + "...";
        }
        
        // The avatar frame is a 120 square, 15 from the left edge and vertically centred. The
        // sprite fills it but has no texture until LoadImages runs.
        AddInternal(new Container()
        {
            Masking = true,
            CornerRadius = 15,
            Depth = -1,
            Size = new Vector2(120),
            X = 15,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Child = Avatar = new Sprite()
            {
                Size = Vector2.One,
                RelativeSizeAxes = Axes.Both,
                FillMode = FillMode.Fill
            }
        });
        
        // Depth 0.9 puts this layer in front of the Depth 1 base box but behind children at the
        // default depth. Inside it, the 80% black box (Depth -1) draws over the banner sprite
        // (Depth 1) to dim it.
        AddInternal(new Container()
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 0.9f,
            Children = new Drawable[]
            {
                new Box()
                {
                    RelativeSizeAxes = Axes.Both, 
                    Colour = Colour4.Black, 
                    Alpha = 0.8f,
                    Depth = -1
                },
                BGSprite = new Sprite()
                {
                    Depth = 1,
                    Size = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    FillMode = FillMode.Fill,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                }
            }
        });

        // Only tooltip cards load their images during Load.
        if (_isToolTip)
        {
            LoadImages();
        }
    }

    /// <summary>
    /// Cancelling before base disposal lets image loads that are still running observe the token
    /// and stop.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _onDispose.Cancel();
        }

        base.Dispose(isDisposing);
    }

    public async Task LoadImages()
    {
        // Returns before any load starts if the card is already disposed or cancelled.
        if (IsDisposed || _onDispose.IsCancellationRequested)
        {
            return;
        }
        
        // The avatar loads first and the banner second, one after the other. Each result is passed
        // to Schedule so it runs on the drawable's update thread rather than on the task's thread.
        await Avatar.LoadAsyncSprite(TextureStore, AvatarUrl, AssetsConstants.DefaultAvatar, 100,
            _onDispose.Token).ContinueWith(s => Schedule(s.Result));
        
        await BGSprite.LoadAsyncSprite(TextureStore, ApiUris.UserBanner(User.ID), "background.png", 100,
            _onDispose.Token).ContinueWith(s => Schedule(s.Result));
    }

    /// <summary>
    /// Called from Load, either directly or after the role badge loads; offset is the new badge's
    /// X. Each call adds another badge, so it should run once per card.
    /// </summary>
    public void SetOnlineStatus(float offset)
    {
        Colour4 statusColor;
        LocalisableString statusText;
        // Any status not listed, Hidden included, gets the offline colour and label.
        switch (User.Presence.Status)
        {
            case UserStatus.Online:
                // The online badge fill is darkened, while the border below uses the plain
                // OnlineColor.
                statusColor = GameColors.OnlineColor.Darken(1);
                    
                statusText = Localisation.Strings.Modules.PelmerelNetworkStrings.StatusOnline;
                break;
            case UserStatus.Occupied:
                statusColor = GameColors.DndColor;
                    
                statusText = Localisation.Strings.Modules.PelmerelNetworkStrings.StatusOccupied;
                break;
            case UserStatus.Away:
                statusColor = GameColors.AfkColor;
                    
                statusText = Localisation.Strings.Modules.PelmerelNetworkStrings.StatusAway;
                break;
            default:
                statusColor = GameColors.OfflineColor;
                    
                statusText = Localisation.Strings.Modules.PelmerelNetworkStrings.StatusOffline;
                break;
        }

        // Hidden status gets no border at all. Any other status gets a 5-wide border, but statuses
        // outside the three matched ones keep the existing BorderColour.
        if (User.Presence.Status != UserStatus.Hidden)
        {
            BorderThickness = 5;
            BorderColour = User.Presence.Status switch {
                UserStatus.Online => GameColors.OnlineColor,
                UserStatus.Occupied => GameColors.DndColor,
                UserStatus.Away => GameColors.AfkColor,
                _ => BorderColour
            };
        }

        // Same pill shape, height and Y of 60 as the role badge, so the two badges line up side by
        // side.
        AddInternal(new CircularContainer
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
                    Colour = statusColor 
                },
                new SpriteText
                {
                    Text = statusText, 
                    Font = new FontUsage("Varela", 20),
                    Margin = new MarginPadding 
                    {
                        Left = 12.5f,
                        Right = 12.5f
                    },
                    Depth = -1,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                },
            }
        });
    }
}
