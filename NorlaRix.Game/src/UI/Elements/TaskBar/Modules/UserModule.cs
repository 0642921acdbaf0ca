/*
 * A taskbar button that shows the current user's name and avatar, opens or closes the login screen
 * on click, and offers a profile context menu from the mouse. During load it builds its
 * background, avatar and name children, then subscribes to the online client's full-connect and
 * disconnect events. Those events swap the shown identity between the user's and the "Guest"
 * defaults. Each frame, Update places the avatar just right of the name and draws a
 * status-coloured border while the login state is Online.
 */
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using osu.Framework.Localisation;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Utils;
using NorlaRix.Common.Enums.Online;
using osu.Framework.Threading;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules
{
    public partial class UserModule : Container, ITaskbarButton, IHasTooltip
    {
        public Sprite UserAvatar { get; private set; }
        public SpriteText Username { get; private set; }
        private Container AvatarContainer { get; set; }
        /// <summary>
        /// Recoloured by SetVisual and faded by the hover handlers; it is null until Load creates
        /// it.
        /// </summary>
        internal Box Background { get; private set; } = null!;
        internal LoginScreen LoginScreen { get; set; }

        [Resolved]
        private OnlineClient OnlineClient { get; set; } = null!;

        [Resolved]
        private GameBase GameBase { get; set; } = null!;
        
        [Resolved]
        private ModulesOverlay Modules { get; set; } = null!;
        
        [Resolved]
        private TextureStore TextureStore { get; set; } = null!;

        internal UserModule(LoginScreen loginScreen)
        {
            LoginScreen = loginScreen;
        }
        /// <summary>
        /// Uses the live-connection flag rather than LoginState, and falls back to "Unknown" when
        /// the user's name is null.
        /// </summary>
        public LocalisableString? TooltipText =>
            !OnlineClient.ClientLiveConnected ? 
                ModulesStrings.UserModuleNotLoggedIn :
                ModulesStrings.UserModuleLoggedIn(OnlineClient.Self.Name ?? "Unknown");

        public LocalisableString? TooltipDesc { get; set; }

        public Drawable? CustomTooltip
        {
            get
            {
                // No custom tooltip unless fully online, and none while the login screen is
                // present, so the profile card never covers it.
                if (OnlineClient.LoginState != LoginState.Online || LoginScreen.IsPresent) return null;
                return new SmallProfile(OnlineClient.Self, true);
            }
        }

        public bool Active { get; set; }
        /// <summary>
        /// Shows or hides based on the old Active value before flipping it: with Active false the
        /// screen is shown, Active becomes true and the background turns Foreground4.
        /// </summary>
        public void Toggle()
        {
            if (Active) LoginScreen.Hide();
            else LoginScreen.Show();
            
            Active = !Active;
            SetVisual(Active);
        }

        public void SetVisual(bool active)
        {
            // A zero duration applies the colour at once; the null check covers calls made before
            // Load has run.
            Background?.FadeColour(active ? GameColors.Foreground4 : GameColors.Foreground2, 0);
        }

        /// <summary>
        /// Unlike Toggle, this sets the state outright and shows or hides the screen even when it
        /// is already in that state.
        /// </summary>
        public void SetActive(bool active)
        {
            Active = active;
            SetVisual(active);
            if (Active) LoginScreen.Show();
            else LoginScreen.Hide();
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            AutoSizeAxes = Axes.X;
            Masking = true;
            CornerRadius = 0;
            // Height is set before the avatar is built because the avatar square is sized from
            // DrawHeight.
            Height = 50;
            AddInternal(Background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Alpha = 0.5f
            });
            // Anchored centre-left, but its X is rewritten every frame in Update so it follows the
            // name's width.
            AddInternal(AvatarContainer = new Container
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                AlwaysPresent = true,
                Size = new Vector2(DrawHeight),
                Masking = true,
                CornerRadius = 5,
                Margin = new MarginPadding{Right = 10},
                Child = UserAvatar = new Sprite
                {
                    Texture = TextureStore.Get(AssetsConstants.DefaultAvatar),
                    RelativeSizeAxes = Axes.Both,
                    FillMode = FillMode.Fit,
                    Size = new Vector2(1),
                }
            });
            AddInternal(Username = new SpriteText
            {
                Anchor = Anchor.CentreLeft, 
                Origin = Anchor.CentreLeft,
                X = 10,
                Font = new FontUsage("Varela", 30),
                Text = "Guest"
            });
            // Subscribed only after the avatar and name exist, since both handlers write to them.
            OnlineClient.FullConnected += OnlineClientOnFullConnected;
            OnlineClient.Disconnected += OnlineClientOnDisconnected;
        }

        private void OnlineClientOnDisconnected()
        {
            // Restores the same default avatar and "Guest" text the module starts with.
            UserAvatar.Texture = TextureStore.Get(AssetsConstants.DefaultAvatar);
            Username.Text = "Guest";
        }

        private void OnlineClientOnFullConnected(User obj)
        {
            Username.Text = obj.Name;
            // Hidden while the remote avatar loads; the default avatar path is passed as the
            // fallback, and a null URI becomes an empty string.
            UserAvatar.Alpha = 0;
            Schedule(() =>
            {
                // The task's result is an action, and Schedule runs it on this drawable's update
                // thread rather than on the task's thread.
                UserAvatar.LoadAsyncSprite(TextureStore, ApiUris.UserAvatar(obj.ID) ?? "", AssetsConstants.DefaultAvatar)
                    .ContinueWith(s => Schedule(s.Result));
            });
        }

        protected override bool OnClick(ClickEvent e)
        {
            Toggle();
            // Returning true consumes the click so it does not reach drawables underneath.
            return true;
        }

        protected override bool OnHover(HoverEvent e)
        {
            // Hovering raises the background to full alpha; losing hover returns it to the
            // starting 0.5.
            Background.FadeIn(100);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            Background.FadeTo(0.5f, 100);
            base.OnHoverLost(e);
        }

        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if (e.Button == MouseButton.Button2)
            {
                // The menu opens one unit right of and one up from the cursor, titled with the
                // user's name and holding a single profile action.
                GameBase.ShowContextMenu(new List<IContextableItem>
                {
                    new ContextableTitle(PelmerelNetworkStrings.MoreActionFor(OnlineClient.Self.Name))
                    {
                        Colour = GameColors.Secondary,
                    },
                    new ContextableButton(PelmerelNetworkStrings.SeeProfile, () => Modules.PelmerelNetwork.ProfileView.ViewProfileAsync(OnlineClient.Self.ID), icon: FontAwesome.Solid.User)
                }, e.ScreenSpaceMousePosition + new Vector2(1, -1));
            }
            // The base result is returned, so this handler does not itself claim the mouse-down.
            return base.OnMouseDown(e);
        }

        protected override void Update()
        {
            base.Update();

            UserAvatar.Size = new Vector2(1);
            // The avatar follows the name with a 10-unit gap: a name at X 10 that is 80 wide puts
            // the avatar at 100.
            AvatarContainer.X = Username.X + Username.Width + 10;
            AvatarContainer.BorderThickness = OnlineClient.LoginState == LoginState.Online ? 3 : 0;
            if (OnlineClient.LoginState == LoginState.Online)
            {
                // The border is drawn at 70% opacity, and any status not matched here uses the
                // offline colour.
                AvatarContainer.BorderColour = (OnlineClient.Self.Presence.Status switch
                {
                    UserStatus.Online => GameColors.OnlineColor,
                    UserStatus.DoNotDisturb => GameColors.DndColor,
                    UserStatus.AFK => GameColors.AfkColor,
                    UserStatus.Offline => GameColors.OfflineColor,
                    _ => GameColors.OfflineColor
                }).Opacity(0.7f);
            }
        }
    }
}
