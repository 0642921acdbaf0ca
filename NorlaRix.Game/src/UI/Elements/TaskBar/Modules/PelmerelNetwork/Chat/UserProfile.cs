/*
 * Draws one user row, 240 by 50, in the network panel. It shows the avatar, a coloured presence
 * dot, the name, the activity text, and an admin or moderator badge placed after the name. The row
 * is dimmed to half opacity when the presence status is zero. Reload takes a new presence and
 * updates the dot, the dimming, the activity and the badge in place, so the row is not rebuilt.
 * Hovering fades in a background, right-clicking opens the user's context menu, and the tooltip is
 * a SmallProfile of the same user.
 */
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat
{
    public class UserProfile : Container, IHasTooltip
    {
        private Box _background;

        public User User { get; set; }

        public Container AvatarCont { get; set; }

        public CircularContainer StatusDot { get; set; }

        public SpriteText Username { get; set; }

        public SpriteText Activity { get; set; }

        /// <summary>
        /// Badge container; it is replaced, not reused, each time UpdateLabel runs.
        /// </summary>
        public CircularContainer UserLabel { get; set; }

        [Resolved]
        private UserManager UserManager { get; set; }

        public UserProfile(User user)
        {
            User = user;

            Height = 50;
            Width = 240;
        }

        public LocalisableString? TooltipText => null;

        public LocalisableString? TooltipDesc => null;

        /// <summary>
        /// A new SmallProfile is built on every read of this property.
        /// </summary>
        public Drawable? CustomTooltip => new SmallProfile(User, true);

        [BackgroundDependencyLoader]
        private void Load(TextureStore store)
        {
            Alpha = User.Presence.Status != 0 ? 1f : 0.5f;

            var spriteAvatar = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                FillMode = FillMode.Fill,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            };

            // The texture loads in the background, and applying it is scheduled back onto the
            // update thread.
            spriteAvatar.LoadAsyncSprite(store, ApiUris.UserAvatar(User.ID), AssetsConstants.DefaultAvatar)
                .ContinueWith(task => Schedule(task.Result));

            AvatarCont = new Container
            {
                Size = new Vector2(50),
                CornerRadius = 5,
                Masking = true,

                Child = spriteAvatar
            };

            AddInternal(AvatarCont);

            StatusDot = new CircularContainer
            {
                Masking = true,
                X = 55,
                Size = new Vector2(15),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.BottomLeft,
                Y = -2,
                Colour = GetColourForStatus(User.Presence.Status),

                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                }
            };

            AddInternal(StatusDot);

            AddInternal(Username = new SpriteText
            {
                Text = User.Name,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.BottomLeft,
                X = 75,
                Y = 2.5f,
                Font = new FontUsage("Varela", size: 25)
            });

            // The badge's X position depends on Username.Width, so it is first built once the name
            // text has finished loading.
            Username.OnLoadComplete += (_) => UpdateLabel();

            AddInternal(Activity = new SpriteText
            {
                Text = User.Presence.Activity,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.TopLeft,
                X = 57,
                Y = 2.5f,
                Font = new FontUsage("Varela", size: 20),
                Colour = Colour4.White.Opacity(0.6f)
            });

            // Depth 1 keeps this box behind the other children, which keep the default depth of 0.
            // Alpha 0 leaves it hidden until hover.
            AddInternal(_background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Foreground2,
                Depth = 1,
                Alpha = 0
            });
        }

        protected override bool OnHover(HoverEvent e)
        {
            _background.FadeIn(100);
            // Returning true makes this row the hover target, so it keeps receiving HoverLost.
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            _background.FadeOut(100);
        }

        protected void UpdateLabel()
        {
            // The previous badge is expired before a new one is added, so repeated calls never
            // stack badges.
            UserLabel?.Expire();

            // The badge starts 5 units after the end of the name. For example, with Username.X at
            // 75 and a width of 100, X becomes 180.
            AddInternal(UserLabel = new CircularContainer
            {
                Masking = true,
                AutoSizeAxes = Axes.X,
                X = Username.Width + Username.X + 5,
                Height = 20,
                Y = 5,
            });

            // Administrator is checked before Moderator, so a user with both roles shows only the
            // admin badge. When Roles is null or holds neither role, the container is still added
            // but stays empty.
            if (User.Roles?.Contains(RoleConstants.Administrator) ?? false)
            {
                UserLabel.Add(new SpriteText
                {
                    Font = new FontUsage("Varela", 20),
                    Text = PelmerelNetworkStrings.UserAdmin,
                    Depth = 0,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Padding = new MarginPadding { Left = 10, Right = 10 }
                });
                // Depth 1 puts the coloured box behind the label text, which has depth 0.
                UserLabel.Add(new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Primary
                });
            }
            else if (User.Roles?.Contains(RoleConstants.Moderator) ?? false)
            {
                UserLabel.Add(new SpriteText
                {
                    Font = new FontUsage("Varela", 20),
                    Text = PelmerelNetworkStrings.UserMod,
                    Depth = 0,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Padding = new MarginPadding { Left = 10, Right = 10 }
                });
                UserLabel.Add(new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = GameColors.Secondary
                });
            }
        }

        /// <summary>
        /// Every mouse button is consumed. Only the right button opens the menu, placed 2 units
        /// right of and 2 units above the cursor.
        /// </summary>
        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if (e.Button == osuTK.Input.MouseButton.Right)
                UserManager.ShowContextForUser(User, e.ScreenSpaceMousePosition + new Vector2(2, -2));

            return true;
        }

        /// <summary>
        /// This writes into the User instance held by this row. It needs Load to have run first,
        /// because StatusDot and Activity are created there.
        /// </summary>
        public void Reload(UserOnlinePresence presence)
        {
            User.Presence = presence;
            Alpha = User.Presence.Status != 0 ? 1f : 0.5f;
            StatusDot.Colour = GetColourForStatus(User.Presence.Status);
            Activity.Text = User.Presence.Activity;
            // The badge is rebuilt so its position follows the current name width.
            UpdateLabel();
        }

        /// <summary>
        /// Any status outside the four listed ones gets the offline colour.
        /// </summary>
        public static Colour4 GetColourForStatus(UserStatus status) => status switch
        {
            UserStatus.Offline => GameColors.OfflineColor,
            UserStatus.Afk => GameColors.AfkColor,
            UserStatus.DoNotDisturb => GameColors.DndColor,
            UserStatus.Online => GameColors.OnlineColor,
            _ => GameColors.OfflineColor,
        };
    }
}
