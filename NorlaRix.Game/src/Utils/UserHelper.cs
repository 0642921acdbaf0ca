/*
 * Builds the right-click menu for a user and carries out the actions it offers. The numeric-ID
 * overload fetches the user and passes it to the User overload, which enables or disables each
 * button by comparing the target's rank with the signed-in user's rank. The DM helpers keep three
 * things in step: the OpenChannels setting (a JSON list of user IDs), ChatView's OpennedDMs list
 * and the channel panel. Moderation actions go out as chat-message packets carrying slash-command
 * text, while blocking and friending send SetFriend packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using Newtonsoft.Json;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osuTK.Graphics;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;
namespace NorlaRix.Game.Utils;

public static class UserHelper
{
    /// <summary>
    /// An ID of 0, or a null result from GetUser, shows no menu at all. Because the method is async
    /// void, callers cannot await it, and the menu appears only after the fetch returns.
    /// </summary>
    public static async void ShowContextForUser(long userID, Vector2 cursorPos)
    {
        if (userID == 0) return;
        var u = await GameBase.Instance.SoltevikClient.GetUser(userID, 1000);
        if (u == null)
        {
            return;
        }

        ShowContextForUser(u, cursorPos);
    }

    public static void SeeUserProfile(User user)
    {
        ANMainWindow.Instance.ProfileView.ViewProfile(user);
    }

    public static void ShowContextForUser(User user, Vector2 cursorPos)
    {
        // The title sits at index 0 and See Profile at index 1, so the DM button inserted at index
        // 1 below ends up between them.
        var options = new List<IContextableItem>
        {
           new ContextableTitle(user.Username??"")
           {
               Colour = GameColors.Secondary
           },
            new ContextableButton("See Profile", () => SeeUserProfile(user), true, FontAwesome.Solid.User),
        };

        // When the target is the signed-in user, the menu shows only the title and See Profile.
        if (user.ID != GameBase.Instance.SoltevikClient.Self.ID)
        {
            options.Insert(1,
                new ContextableButton("Send DM", () => OpenDM(user), true, FontAwesome.Solid.Inbox));

            // The rank checks use equality, so a moderator gets only the Mod section and an admin
            // only the Admin section, never both.
            if (GameBase.Instance.SoltevikClient.Self.Rank == UserRank.Moderator)
            {
                options.Add(new ContextableTitle("Mod action")
                {
                    Colour = GameColors.Secondary
                });
                // Restrict is enabled only when the target's rank lies strictly between Restricted
                // and the viewer's own rank, which relies on the enum's ordering. For example, a
                // moderator cannot restrict another moderator.
                options.Add(new ContextableButton($"Restrict {user.Username}", () => RestrictUser(user),
                    user.Rank > UserRank.Restricted && user.Rank < GameBase.Instance.SoltevikClient.Self.Rank,
                    FontAwesome.Solid.UserLock));
                options.Add(new ContextableButton($"Restore {user.Username}", () => RestoreUser(user),
                    user.Rank == UserRank.Restricted, FontAwesome.Solid.Undo));
            }

            if (GameBase.Instance.SoltevikClient.Self.Rank == UserRank.Admin)
            {
                options.Add(new ContextableTitle("Admin action")
                {
                    Colour = GameColors.Secondary
                });
                options.Add(new ContextableButton($"Restrict {user.Username}", () => RestrictUser(user),
                    user.Rank > UserRank.Restricted && user.Rank < GameBase.Instance.SoltevikClient.Self.Rank,
                    FontAwesome.Solid.UserLock));
                // Clicking Ban does not ban anyone: it opens a second menu at the same cursor
                // position, and only its Proceed anyway button calls BanUser. Both buttons share
                // the same enabled condition.
                options.Add(new ContextableButton($"Ban {user.Username}", () =>
                {
                    ContextMenu.ShowContextMenu(new List<IContextableItem>
                    {
                        new ContextableTitle(
                            "Warning, if you ban this user, you can't unban him from the UI. Reffer to /restore <user>"),
                        new ContextableButton("Proceed anyway", () => BanUser(user),
                            user.Rank > 0 && user.Rank < GameBase.Instance.SoltevikClient.Self.Rank,
                            FontAwesome.Solid.Ban)
                        {
                            Colour = Colour4.Red
                        }
                    }, cursorPos);
                }, user.Rank > 0 && user.Rank < GameBase.Instance.SoltevikClient.Self.Rank,
                    FontAwesome.Solid.Ban));
                options.Add(new ContextableButton($"Restore {user.Username}", () => RestoreUser(user),
                    user.Rank == UserRank.Restricted, FontAwesome.Solid.Undo));
            }
        }

        ContextMenu.ShowContextMenu(options, cursorPos);
    }

    public static void CloseDM(UserChannel userChan)
    {
        // The method acts only when the channel's user ID is already in the stored list; otherwise
        // it changes nothing.
        var opennedChannels =
            JsonConvert.DeserializeObject<List<long>>(
                GameBase.Instance.Context.GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value);
        if (opennedChannels.Contains(userChan.User.ID))
        {
            // If the closed channel is the one being shown, the first listed channel is clicked
            // before the closed channel is removed.
            if (ANMainWindow.Instance.ChatView.CurrentChannel == userChan)
                ANMainWindow.Instance.ChatView.Channels.FirstOrDefault()?.TriggerClick();
            var channels =
                GameBase.Instance.Context.GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value;
            var list = JsonConvert.DeserializeObject<List<long>>(channels);
            list.Remove(userChan.User.ID);
            // Remove drops only the first matching ID, and Distinct collapses any repeats before
            // the list is saved back.
            GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.OpenChannels,
                JsonConvert.SerializeObject(list.Distinct().ToList()));
            ANMainWindow.Instance.ChatView.OpennedDMs.Remove(userChan);
            ANMainWindow.Instance.ChatView.ReloadChannels(null);
        }
    }

    public static void OpenDM(User user)
    {
        // The view switches to chat first so that the channel clicks below land in the visible
        // chat view.
        if (ANMainWindow.Instance.CurrentView != View.Chat)
        {
            ANMainWindow.Instance.SwitchView(View.Chat);
        }

        if (JsonConvert.DeserializeObject<List<long>>(GameBase.Instance.Context.GameConfigManager
                .GetBindable<string>(MainSettings.OpenChannels).Value).Contains(user.ID))
        {
            // An already-open DM is looked up by ChannelId, and the click is queued on the
            // scheduler so it runs after ReloadChannels.
            var chan = ANMainWindow.Instance.ChatView.OpennedDMs.Find(s => s.ChannelId == user.ID);
            ANMainWindow.Instance.ChatView.ReloadChannels(null);
            Context.Ctx.Scheduler.Add(() => chan.TriggerClick(), true);
        }
        else
        {
            // A new DM channel is added to both the panel and OpennedDMs before its user ID is
            // appended to the saved setting.
            var chan = new UserChannel(user);
            ANMainWindow.Instance.ChatView.LeftPanel.Add(chan);
            ANMainWindow.Instance.ChatView.OpennedDMs.Add(chan);
            var channels =
                GameBase.Instance.Context.GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value;
            var list = JsonConvert.DeserializeObject<List<long>>(channels);
            list.Add(user.ID);
            GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.OpenChannels,
                JsonConvert.SerializeObject(list.Distinct().ToList()));
            ANMainWindow.Instance.ChatView.ReloadChannels(null);
            // The click is delayed by 100 ms and does not repeat, which gives the reloaded channel
            // list time to settle before the new channel is selected.
            Context.Ctx.Scheduler.AddDelayed(() => { chan.TriggerClick(); }, 100, false);
        }
    }

    public static void RestoreUser(User user)
    {
        // The username is lowercased and its spaces are replaced with underscores, so "Some User"
        // is sent as "/restore some_user". The time is in Unix seconds.
        var packet = new ClientPacket(ClientPackets.SendMessage);
        packet.Add("channel_id", 2000000000000000);
        packet.Add("content", $"/restore {user.Username.ToLower().Replace(' ', '_')}");
        packet.Add("time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        GameBase.Instance.SoltevikClient.Send(packet);
    }

    public static void BanUser(User user)
    {
        // This method asks for no confirmation itself; the confirmation step lives in the context
        // menu.
        var packet = new ClientPacket(ClientPackets.SendMessage);
        packet.Add("channel_id", 2000000000000000);
        packet.Add("content", $"/ban {user.Username.ToLower().Replace(' ', '_')}");
        packet.Add("time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        GameBase.Instance.SoltevikClient.Send(packet);
    }

    public static void RestrictUser(User user)
    {
        var packet = new ClientPacket(ClientPackets.SendMessage);
        packet.Add("channel_id", 2000000000000000);
        packet.Add("content", $"/restrict {user.Username.ToLower().Replace(' ', '_')}");
        packet.Add("time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        GameBase.Instance.SoltevikClient.Send(packet);
    }

    public static async Task BlockUser(User user)
    {
        // If the dialog is declined, no packet is sent.
        var res = await Context.Ctx.Overlays.ShowYesNoDialog($"Block {user.Username}", $"Do you want to block {user.Username} ? This will prevent {user.Username} from seeing your activity and you from seeing theirs.");
        if(!res) return;
        var packet = new ClientPacket(ClientPackets.SetFriend);
        packet.Add("target", user.ID);
        // A status of -1 blocks the user, while FriendUser sends 1 to add a friend and 0 to remove
        // one.
        packet.Add("status", -1);
        await GameBase.Instance.SoltevikClient.Send(packet);
    }

    public static async Task<UserRelationship> FriendUser(User user, bool friend)
    {
        var packet = new ClientPacket(ClientPackets.SetFriend);
        packet.Add("target", user.ID);
        packet.Add("status", friend ? 1 : 0);
        await GameBase.Instance.SoltevikClient.Send(packet);
        // The cached relationship is set to Unknown after the packet is sent, so the old value is
        // not kept. The method then returns whatever GetUserRelationship yields for this user.
        user.RelationShip = UserRelationship.Unknown;
        return await GameBase.Instance.SoltevikClient.GetUserRelationship(user, 100);
    }
}
