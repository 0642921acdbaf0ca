/*
 * Shows a taskbar drop-down panel whose contents are rebuilt from scratch each time the online
 * client's login state changes. When offline it offers register and login buttons. While
 * connecting it shows a spinner and a cancel button. When online it shows the avatar, name, status
 * picker, presence toggle and logout button. Show and Hide fade the panel, flip the taskbar
 * button's visual state and fade the shared modules background, and Show also deactivates the
 * other taskbar buttons. Event subscriptions are made during dependency loading, and work done off
 * the update thread is handed back through Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Online;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using NorlaRix.Game.Managers.Auth;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules;

public class LoginScreen : Container, ITaskbarModuleCustom
{
    public ITaskbarButton TaskbarButton { get; set; }
    
    [Resolved]
    private ModulesOverlay Modules { get; set; }
    
    [Resolved]
    private OnlineClient OnlineClient { get; set; }
    
    [Resolved]
    private AuthManager AuthManager { get; set; }
    
    [Resolved]
    private TextureStore TextureStore { get; set; }

    /// <summary>
    /// Show and Hide dereference this cast, so TaskbarButton must hold a UserModule, as
    /// GetTaskbarButton provides, before either runs.
    /// </summary>
    internal UserModule ButtonAnchor => TaskbarButton as UserModule;

    public LoginScreen()
    {
        Width = 400;
        
        // Pinned by its top-right corner to the parent's top-right, then shifted 100 units left.
        // It starts fully transparent.
        Anchor = Origin = Anchor.TopRight;
        X = -100;
        
        Alpha = 0;
    }
    
    public override void Show()
    {
        this.FadeIn(100, Easing.Out);
        ButtonAnchor.SetVisual(true);
        Modules.Background.FadeIn(300);
        
        Modules.Buttons.Where(s => s != TaskbarButton)
            .ForEach(s => s.SetActive(false));
    }

    public override void Hide()
    {
        this.FadeOut(100, Easing.Out);
        ButtonAnchor.SetVisual(false);
        
        // The background check is queued on this drawable's scheduler rather than run inline, so
        // it fades out only if no taskbar button is active when the queued work runs.
        Schedule(() =>
        {
            if (!Modules.Buttons.Any(s => s.Active))
                Modules.Background.FadeOut(300);
        });
    }

    public ITaskbarButton GetTaskbarButton()
    {
        // Created on first request and reused afterwards, so the panel and its button stay paired.
        return TaskbarButton ??= new UserModule(this);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Builds the view for the current state once, because the event below only fires on later
        // changes.
        Reload(OnlineClient.LoginState);

        OnlineClient.LoginStateChanged += Reload;
        OnlineClient.SelfPresenceChanged += SelfPresenceChanged;
    }

    private void SelfPresenceChanged(UserOnlinePresence obj)
    {
        // Presence changes only matter to the online view, which shows the name and status, so
        // other states skip the rebuild.
        if (OnlineClient.LoginState != LoginState.Online)
            return;
        
        Schedule(() => Reload(OnlineClient.LoginState));
    }

    private void Reload(LoginState state)
    {
        // The argument is ignored and the state is read again from the client. Clear drops the
        // previous view's children so views do not stack, and any state outside the three handled
        // ones throws.
        Clear();

        switch (OnlineClient.LoginState)
        {
            case LoginState.Offline:
                SetScreenToLogin();
                break;
            
            case LoginState.Connecting:
                SetScreenToConnecting();
                break;
            
            case LoginState.Online:
                SetScreenToLogged();
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void SetScreenToConnecting()
    {
        Height = 60;
        Width = 400;
        
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1f,
            Colour = GameColors.Background,
            Masking = true,
            CornerRadius = 10
        });
        
        AddInternal(new LoadingIcon
        {
            RelativePositionAxes = Axes.X,
            X = 0.75f,
            Origin = Anchor.Centre,
            Anchor = Anchor.CentreLeft,
            Size = new Vector2(20)
        });

        // With Width 400, each half-slot is 400 / 2 - 10 = 190 wide. Offsets of -5 and +5 from the
        // centre put the cancel button at -195..-5 and the dark slot at 5..195, leaving a 10-unit
        // gap.
        var button = new UIButton(GlobalStrings.Cancel,
            new Vector2(-5, 0), new Vector2(DrawWidth / 2 - 10, 50),
            GameColors.Primary, AuthManager.Cancel,
            Anchor.Centre, Anchor.CentreRight);

        // This dark rounded box fills the right-hand slot behind the spinner. Its depth of 0.9
        // sits between the background (1) and the spinner (default 0). The spinner's relative X of
        // 0.75 (300 of 400) is that slot's centre.
        AddInternal(new Container
        {
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
            },
            
            Masking = true,
            AlwaysPresent = true,
            
            CornerRadius = 12.5f,
            
            Position = new Vector2(5, 0),
            Size = new Vector2(DrawWidth / 2 - 10, 50),
            
            Origin = Anchor.CentreLeft,
            Anchor = Anchor.Centre,
            
            Depth = 0.9f,
            Colour = Colour4.Black.Opacity(0.7f)
        });
        
        AddInternal(button);

        // Re-evaluated every frame, so the button dims to half alpha and ignores input whenever
        // AuthManager says cancelling is not possible.
        button.OnUpdate += _ =>
        {
            button.Alpha = AuthManager.IsCancellable() ? 1 : 0.5f;
            button.HandleInput = AuthManager.IsCancellable();
        };
    }

    private void SetScreenToLogin()
    {
        Height = 60;
        Width = 400;

        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1f,
            Colour = GameColors.Background,
            Masking = true,
            CornerRadius = 10
        });
        
        AddInternal(new UIButton(
            ModulesStrings.Register,
            new Vector2(-5, 0), new Vector2(DrawWidth / 2 - 10, 50),
            GameColors.Tertiary, Register,
            Anchor.Centre, Anchor.CentreRight));
        
        // Mirrors the register button: Register sits left of centre and Login sits right of it.
        AddInternal(new UIButton(ModulesStrings.Login,
            new Vector2(5, 0), new Vector2(DrawWidth / 2 - 10, 50),
            GameColors.Secondary, () => OnlineClient.UserLogin(),
            Anchor.Centre, Anchor.CentreLeft));
    }

    private void SetScreenToLogged()
    {
        // The online view needs more room: a 180-unit avatar on the left and a 340–350-wide column
        // of controls on the right.
        Height = 205;
        Width = 550;

        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1f,
            Colour = GameColors.Background,
            Masking = true,
            CornerRadius = 10
        });

        // Kept invisible until the avatar texture arrives, so nothing blank flashes.
        var sprite = new Sprite
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Size = new Vector2(180),
            X = 10,
            Alpha = 0
        };
        
        AddInternal(sprite);
        
        AddInternal(new AutoScrollContainer(Direction.Horizontal)
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            AutoSizeAxes = Axes.Y,
            Width = 350,
            X = -10,
            Y = 10,
            
            Child = new SpriteText
            {
                Text = OnlineClient.Self.Name,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Margin = new MarginPadding { Left = 10 },
                Font = new FontUsage("Varela", 40)
            }
        });
        
        // Maps the localised labels shown in the drop-down to the status each one selects. The
        // current status is passed in as the initial selection.
        Dictionary<LocalisableString, UserStatus> statusesSelector = new()
        {
            [PelmerelNetworkStrings.StatusOnline] = UserStatus.Online,
            [PelmerelNetworkStrings.StatusAway] = UserStatus.Away,
            [PelmerelNetworkStrings.StatusOccupied] = UserStatus.Dnd,
            [PelmerelNetworkStrings.StatusInvisible] = UserStatus.Invisible
        };
        
        var statuses = new DropDown<UserStatus>(statusesSelector, OnlineClient.Self.Presence.Status)
        {
            Width = 340,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 60,
            Height = 40,
            Depth = -1,
        };
        
        // The title is coloured once loading completes, and each generated submenu entry is
        // coloured through the same method.
        statuses.OnLoadComplete += _ => SetToStatusColor(statuses.Title, OnlineClient.Self.Presence.Status);
        statuses.SubmenuCreationParameters += SetToStatusColor;

        // The chosen status is written to SelfPresence before SetPresence is awaited, so the
        // outgoing presence includes it.
        statuses.OnChange += async () =>
        {
            OnlineClient.SelfPresence.Status = statuses.Selected;
            await OnlineClient.SetPresence();
        };

        AddInternal(statuses);
        
        var showPresence = new ToggleSwitch(GameColors.Secondary)
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 110,
            State = OnlineClient.ShowPresence
        };

        AddInternal(new SpriteText
        {
            Text = PelmerelNetworkStrings.SharePresence,
            
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            
            X = -60,
            Y = 110,
            
            Font = new FontUsage("Varela", 25),
        });

        showPresence.OnChange += async () =>
        {
            // Same pattern as the status picker: update the client flag, then push the presence.
            OnlineClient.ShowPresence = showPresence.State;
            await OnlineClient.SetPresence();
        };

        AddInternal(showPresence);

        AddInternal(new UIButton(ModulesStrings.Logout,
            new Vector2(-10), new Vector2(340, 50),
            GameColors.Primary, () => OnlineClient.Logout(),
            Anchor.BottomRight, Anchor.BottomRight));
        
        // Fetched off the update thread and not awaited. If the user's avatar comes back null, the
        // default avatar asset is loaded instead.
        _ = Task.Run(async () =>
        {
            var texture = await TextureStore.GetAsync(ApiUris.UserAvatar(OnlineClient.Self.ID));
            texture ??= await TextureStore.GetAsync(AssetsConstants.DefaultAvatar);
            
            // Applying the texture and fading in go through Schedule so the sprite is touched on
            // the update thread.
            Schedule(() =>
            {
                sprite.Texture = texture;
                sprite.FadeIn();
            });
        });
    }

    private void SetToStatusColor(Drawable container, UserStatus status)
    {
        // Colours a drawable by status, for example Away gives GameColors.AfkColor. Values outside
        // the four listed statuses throw.
        container.Colour = status switch
        {
            UserStatus.Invisible => Colour4.Gray,
            UserStatus.Away => GameColors.AfkColor,
            UserStatus.Dnd => GameColors.DndColor,
            UserStatus.Online => GameColors.OnlineColor,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
    }

    private void Register()
    {
        // The panel is hidden and the registration form is faded in within one scheduled step.
        Schedule(() =>
        {
            Hide();
            Modules.RegisterForm.FadeIn(200);
        });
    }
}
