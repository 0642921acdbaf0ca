/*
 * Handles packets pushed from the server hub: presence updates, public and private chat messages
 * and server notifications, each method tagged with the packet type it serves. A chat handler adds
 * a message to its channel's list once. When that channel is not on screen, it marks the channel
 * unread and flashes the chat button. Otherwise it appends or merges a message sprite and keeps
 * the view pinned to the bottom if it was already there. Work that touches channel lists and the
 * chat view is routed onto the update thread through the injected Scheduler.
 */
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Enums.Server.Packets;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Packets.System;
using NorlaRix.Common.Server.Packets.Users;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online.Attributes;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Development;
using osu.Framework.Graphics;
using osu.Framework.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;

namespace NorlaRix.Game.Online.SignalR
{
    public class SignalRHandlers
    {

        [Resolved]
        private OverlayManager Overlays { get; set; }

        [Resolved]
        private OnlineClient OnlineClient { get; set; }

        [Resolved]
        private UserManager UserManager { get; set; }

        [Resolved]
        private ModulesOverlay Modules { get; set; }

        [Resolved]
        private Scheduler Scheduler { get; set; }

        /// <summary>
        /// Static, so subscribers get every presence packet, the user's own included, no matter
        /// which instance handled it; it is raised after the self-status update.
        /// </summary>
        public static event Action<UserPresencePacket> UserPresenceReceived;

        [SignalRHandler(PacketType.UserPresence)]
        public void UserPresence(UserPresencePacket userPresence)
        {
            if (userPresence.UserId == OnlineClient.Self.ID)
            {
                OnlineClient.SelfStatusChanged(userPresence);
            }

            UserPresenceReceived?.Invoke(userPresence);
        }

        [SignalRHandler(PacketType.PublicMessage)]
        public void PublicMessage(PublicMessage publicMessage)
        {
            // The channel's message list is read and written on the update thread only, so a push
            // arriving on the hub's thread is handled there.
            if (!ThreadSafety.IsUpdateThread)
            {
                Scheduler.Add(() => PublicMessage(publicMessage));
                return;
            }

            // A message for a channel not yet listed in the chat view is dropped.
            var chan = Modules.PelmerelNetwork.ChatView.Channels.Find(s => s.ChannelId == publicMessage.ChannelID);
            if (chan == null) return;

            // Duplicate pushes are ignored by message ID, so a message delivered twice is stored
            // and shown once.
            if (chan.Messages.Any(s => s.ID == publicMessage.ID)) return;

            chan.Messages.Add(publicMessage);

            // A popup appears only when the content contains the mention tag for the current user,
            // the sender is someone else, and the user is not in DND; with Self.ID 42 the tag is
            // <ping:42>. The content is lower-cased before the search.
            if (publicMessage.Content.ToLower().Contains("<ping:" + OnlineClient.Self.ID + ">") && publicMessage.SenderID != OnlineClient.Self.ID && OnlineClient.SelfPresence.Status != UserStatus.DND)
            {
                Task.Run(() =>
                {
                    // The popup needs a User, so one is built from the message's sender ID and
                    // name, with the other fields empty or defaulted; clicking it opens the
                    // modules overlay, toggles the network button and makes this channel active.
                    Overlays.ShowMessage(
                        new User
                        {
                            ID = publicMessage.SenderID,
                            Name = publicMessage.SenderName,
                            CreatedAt = DateTime.MinValue,
                            LastActivity = DateTime.UtcNow,
                            Presence = null,
                            Email = null,
                            Roles = null,
                            Permissions = null,
                            Authority = 0
                        },
                        publicMessage,
                        5000,
                        () =>
                        {
                            Modules.Show();
                            Modules.PelmerelNetworkButton.Toggle();
                            Modules.PelmerelNetwork.ChatView.SetChannelActive(chan);
                        }
                    );
                    return Task.CompletedTask;
                });
            }

            // If this channel isn't the current one, the chat view isn't showing, or the panel is
            // inactive, the message stays only in the channel's list and no sprite is created
            // here.
            if (Modules.PelmerelNetwork.ChatView.CurrentChannel != chan || Modules.PelmerelNetwork.CurrentView != View.Chat || !Modules.PelmerelNetwork.IsActive)
            {
                chan.Unread();
                Modules.PelmerelNetwork.FlashUnread();
                return;
            }

            // Distance from the top to the bottom of the scroll range; a scroll position within 10
            // of it means the user was reading at the bottom.
            var lastScrolled = Modules.PelmerelNetwork.ChatView.MainContainer.AvailableContent - Modules.PelmerelNetwork.ChatView.MainContainer.DisplayableContent;

            // For example, with AvailableContent 1000 and DisplayableContent 400 the bottom is at
            // 600, so any position from 590 up counts as following the end; otherwise the channel
            // is marked unread even though it is on screen.
            var followEnd = Modules.PelmerelNetwork.ChatView.MainContainer.Current >= lastScrolled - 10;
            if (followEnd)
                chan.LastScroll = -1;
            else
            {
                chan.Unread();
                Modules.PelmerelNetwork.FlashUnread();
            }

            // Sprite creation is queued for a later scheduler pass instead of done inline, and
            // followEnd is captured from before the new content is added.
            Scheduler.Add(() =>
            {
                var lastMessage = Modules.PelmerelNetwork.ChatView.MainContainer.Where(s => s is MessageSprite).MaxBy(s => ((MessageSprite)s).Message.DateTime) as MessageSprite;

                // A message joins the newest sprite when both have the same sender and their
                // timestamps differ by less than 600; the same sender 120 apart merges, while a
                // different sender or a gap of 700 starts a new sprite.
                if (lastMessage != null && Math.Abs(lastMessage.Message.DateTime.ToUnixTimestamp() - publicMessage.DateTime.ToUnixTimestamp()) < 600 &&
                    lastMessage.Message.SenderID == publicMessage.SenderID)
                {
                    // MergedMessages keeps the same message from being appended twice to one
                    // sprite.
                    if (!lastMessage.MergedMessages.Contains(publicMessage))
                    {
                        lastMessage.ParseNewText(publicMessage.Content);
                        lastMessage.MergedMessages.Add(publicMessage);
                    }
                }
                else
                {
                    var newMessage = new MessageSprite(publicMessage);
                    Modules.PelmerelNetwork.ChatView.MainContainer.Add(newMessage);
                    newMessage.LoadAvatar();
                }

                if (followEnd)
                    Scheduler.AddDelayed(() =>
                    {
                        Modules.PelmerelNetwork.ChatView.MainContainer.ScrollToEnd(animated: false);
                    }, 20);
            });
        }

        [SignalRHandler(PacketType.PrivateMessage)]
        public async void PrivateMessage(PrivateMessage privateMessage)
        {
            // When the current user sent the message (IDs compared case-insensitively), the
            // channel is the one for privateMessage.User, otherwise the sender's; a faulted or
            // cancelled lookup becomes null and the message is dropped.
            var chan = await UserManager.GetOrCreateUserChannel(
                string.Equals(privateMessage.SenderID, OnlineClient.Self.ID, StringComparison.InvariantCultureIgnoreCase) ? privateMessage.User : privateMessage.SenderID)
                .ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : null);

            if (chan == null) return;

            // Everything after the await may run on another thread, so the channel's message list
            // and all UI work, including the popup, go through the scheduler.
            Scheduler.Add(() =>
            {
                if (chan.Messages.Any(s => s.ID == privateMessage.ID)) return;
                chan.Messages.Add(privateMessage);

                if (Modules.PelmerelNetwork.ChatView.CurrentChannel != chan || Modules.PelmerelNetwork.CurrentView != View.Chat || !Modules.PelmerelNetwork.IsActive)
                {
                    chan.Unread();
                    Modules.PelmerelNetwork.FlashUnread();
                    // Unlike public messages, a private message raises a popup whenever its
                    // channel isn't on screen, unless the user sent it or is in DND; no mention is
                    // needed.
                    if (privateMessage.SenderID != OnlineClient.Self.ID && OnlineClient.SelfPresence.Status != UserStatus.DND)
                    {
                        Overlays.ShowMessage(
                            new User
                            {
                                ID = privateMessage.SenderID,
                                Name = privateMessage.SenderName,
                                CreatedAt = DateTime.MinValue,
                                LastActivity = DateTime.UtcNow,
                                Presence = null,
                                Email = null,
                                Roles = null,
                                Permissions = null,
                                Authority = 0
                            },
                            privateMessage,
                            5000,
                            () =>
                            {
                                Modules.Show();
                                Modules.PelmerelNetworkButton.Toggle();
                                Modules.PelmerelNetwork.ChatView.SetChannelActive(chan);
                            }
                        );
                        return;
                    }
                    return;
                }

                // From here the logic mirrors PublicMessage, except that the sprite work runs in
                // this same scheduled action instead of a second one.
                var lastScrolled = Modules.PelmerelNetwork.ChatView.MainContainer.AvailableContent - Modules.PelmerelNetwork.ChatView.MainContainer.DisplayableContent;

                var followEnd = Modules.PelmerelNetwork.ChatView.MainContainer.Current >= lastScrolled - 10;
                if (followEnd)
                    chan.LastScroll = -1;
                else
                {
                    chan.Unread();
                    Modules.PelmerelNetwork.FlashUnread();
                }

                var lastMessage = Modules.PelmerelNetwork.ChatView.MainContainer.Where(s => s is MessageSprite).MaxBy(s => ((MessageSprite)s).Message.DateTime) as MessageSprite;

                if (lastMessage != null && Math.Abs(lastMessage.Message.DateTime.ToUnixTimestamp() - privateMessage.DateTime.ToUnixTimestamp()) < 600 &&
                    lastMessage.Message.SenderID == privateMessage.SenderID)
                {
                    if (!lastMessage.MergedMessages.Contains(privateMessage))
                    {
                        lastMessage.ParseNewText(privateMessage.Content);
                        lastMessage.MergedMessages.Add(privateMessage);
                    }
                }
                else
                {
                    var newMessage = new MessageSprite(privateMessage);
                    Modules.PelmerelNetwork.ChatView.MainContainer.Add(newMessage);
                    newMessage.LoadAvatar();
                }

                if (followEnd)
                    Scheduler.AddDelayed(() =>
                    {
                        Modules.PelmerelNetwork.ChatView.MainContainer.ScrollToEnd(animated: false);
                    }, 20);
            });
        }

        [SignalRHandler(PacketType.ServerNotification)]
        public void ServerNotification(ServerNotificationPacket notification)
        {
            // A colour string that TryParseHex rejects falls back to GameColors.Secondary, so a
            // malformed value still shows the notification.
            var parseColour = Colour4.TryParseHex(notification.Colour, out var parsed);
            var colour = parseColour ? parsed : GameColors.Secondary;
            Overlays.ShowMessage(notification.Message, colour, 5000, source: NotificationSource.Server);
        }
    }
}
