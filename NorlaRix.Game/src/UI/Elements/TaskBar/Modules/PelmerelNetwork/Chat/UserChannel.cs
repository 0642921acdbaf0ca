/*
 * Shows a direct-message chat channel for one user, with that user's avatar as the channel icon, a
 * right-click menu and message loading from the server. The avatar is built during dependency
 * loading and its texture arrives asynchronously. Message fetching asks the server for this user's
 * DM history, then merges new entries into the inherited Messages list on the update thread,
 * skipping IDs it already holds. When a page comes back shorter than 50 entries, the channel marks
 * the start of its history as reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat
{
    public class UserChannel : Channel
    {
        public User User { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private UserManager UserManager { get; set; }

        [Resolved]
        private OverlayManager Overlays { get; set; }
        public UserChannel(User user)
            : base(user?.Name)
        {
            User = user;
        }

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            var avatar = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                FillMode = FillMode.Fill,
            };

            IconContainer.Child = new CircularContainer
            {
                Masking = true,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,

                Size = new Vector2(0.8f),
                RelativeSizeAxes = Axes.Both,

                Child = avatar
            };

            // The load task's result is handed to Schedule, so applying the texture runs on the
            // update thread rather than on the thread that finished the download.
            avatar.LoadAsyncSprite(textures, ApiUris.UserAvatar(User.ID), AssetsConstants.DefaultAvatar)
                .ContinueWith(s => Schedule(s.Result));
        }

        protected override bool OnMouseDown(MouseDownEvent e)
        {
            // Only right clicks open the menu; every other button goes straight to the base
            // handler.
            if (e.Button != osuTK.Input.MouseButton.Right)
                return base.OnMouseDown(e);

            var items = new List<IContextableItem>
            {
                new ContextableTitle(User.Name ?? "") { Colour = GameColors.Secondary },
                new ContextableButton(PelmerelNetworkStrings.CloseDm, () => UserManager.CloseDm(this)),
                new ContextableButton(PelmerelNetworkStrings.MoreAction, () => UserManager.ShowContextForUser(User, e.ScreenSpaceMousePosition))
            };

            GameBase.ShowContextMenu(items, e.ScreenSpaceMousePosition);
            // Base handling still runs after the menu is shown, so the click is not consumed here.
            return base.OnMouseDown(e);
        }

        protected override async Task FetchNewMessages()
        {
            var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.DirectMessageHistory(User.ID));

            await AuthManager.AuthentifyWebRequest(request);

            var response = await request.GetJson<Dictionary<string, dynamic>[]>();

            if (!request.Response.IsSuccessStatusCode)
            {
                // A 429 response returns quietly with no message; any other failure shows a
                // generic server error. Both paths leave Messages unchanged.
                if (request.Response.StatusCode != System.Net.HttpStatusCode.TooManyRequests)
                    Overlays.ShowMessage(ServerStrings.ServerUnknownError, Colour4.Red);
                return;
            }

            // Fewer than 50 entries is taken to mean the server had no more to give. For example,
            // 37 entries sets the flag, while exactly 50 leaves it unset.
            if (response.Length < 50)
                HasHitChannelHistory = true;

            // The list is read and written on the update thread only.
            Schedule(() =>
            {
            foreach (var pm in response)
            {
                var mid = Convert.ToInt64(pm["id"]);

                // Duplicate check is a linear scan of Messages for each incoming entry, so
                // refetching the same page adds nothing.
                if (Messages.All(s => s.ID != mid))
                    Messages.Add(new PrivateMessage()
                    {
                        ID = mid,
                        SenderID = pm["user_id"].ToString(),
                        SenderName = pm["user_name"].ToString(),
                        DateTime = pm["created_at"],
                        Content = pm["content"].ToString(),
                        User = pm["user"].ToString()
                    });
            }
            });

            PerformActive();
        }
    }
}
