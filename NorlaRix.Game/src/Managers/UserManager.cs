/*
 * Builds the right-click menu for a user, opens and closes direct-message channels, sends
 * moderation commands and reads or sets follow relationships through the web API. Open DM channels
 * live in two places that must stay in step: the OpenChannels setting, which holds a JSON list of
 * user IDs, and the ChatView.OpennedDMs list of channel drawables. CloseDm, GetOrCreateUserChannel
 * and OpenDm each re-read that JSON, change it, write it back without duplicates and then reload
 * the channel list. Moderation actions are sent as slash-command text posted to the caller's own
 * direct-message endpoint, and relationship calls map the server's two follow flags onto a
 * UserRelationship value.
 */
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Threading;
using osuTK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers.Auth;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Managers
{
    public partial class UserManager
    {
        /// <summary>
        /// These [Resolved] properties are filled by osu.Framework dependency injection; until then
        /// they hold null despite the null! initialisers, so no method here works before injection.
        /// </summary>
        [Resolved]
        private OnlineClient OnlineClient { get; set; } = null!;
        
        [Resolved]
        private AuthManager AuthManager { get; set; } = null!;

        [Resolved]
        private GameConfigManager GameConfigManager { get; set; } = null!;
        
        [Resolved]
        private ModulesOverlay Modules { get; set; } = null!;
        
        [Resolved]
        private GameBase GameBase { get; set; } = null!;
        
        [Resolved]
        private Scheduler Scheduler { get; set; } = null!;
        
        [Resolved]
        private OverlayManager Overlays { get; set; } = null!;

        /// <summary>
        /// Being async void, the caller can't await this or see its errors. It returns silently on
        /// an empty ID or when the lookup finds no user, and otherwise defers to the User overload.
        /// </summary>
        public async void ShowContextForUser(string userID, Vector2 cursorPos)
        {
            if (string.IsNullOrEmpty(userID)) return;

            var user = await OnlineClient.GetUser(userID);

            if (user == null) return;

            this.ShowContextForUser(user, cursorPos);
        }

        public void SeeUserProfile(User user)
        {
            Modules.PelmerelNetwork.ProfileView.ViewProfile(user);
        }

        /// <summary>
        /// A user counts as restricted when their permission list lacks View.
        /// </summary>
        private bool IsUserRestricted(User user)
        {
            return !user.Permissions.Contains(PermissionsConstants.View);
        }

        /// <summary>
        /// Strictly greater authority is required: with equal authority, for example 5 against 5,
        /// every moderation button built below is disabled.
        /// </summary>
        private bool SelfHasPowerOver(User user)
        {
            return OnlineClient.Self.Authority > user.Authority;
        }

        /// <summary>
        /// A user counts as banned when their permission list lacks Connect.
        /// </summary>
        private bool IsUserBanned(User user)
        {
            return !user.Permissions.Contains(PermissionsConstants.Connect);
        }

        private bool IsUserMod(User user)
        {
            return user.Permissions.Contains(PermissionsConstants.ModerateUsers);
        }

        private bool IsUserAdmin(User user)
        {
            return user.Permissions.Contains(PermissionsConstants.ManageUsers);
        }

        /// <summary>
        /// The title and the See Profile button are always present. Entries that need another user
        /// are added only when the target isn't the caller, and the moderation section appears only
        /// when the caller has ModerateUsers or ManageUsers. The third constructor argument of each
        /// moderation button is its enabled state, so buttons stay visible but greyed out when they
        /// don't apply.
        /// </summary>
        public void ShowContextForUser(User user, Vector2 cursorPos)
        {
            List<IContextableItem> items =
            [
                new ContextableTitle(user.Name) { Colour = Constants.GameColors.Secondary },
                new ContextableButton(PelmerelNetworkStrings.SeeProfile, () => SeeUserProfile(user), icon: FontAwesome.Solid.User),
            ];

            if (user.ID != OnlineClient.Self.ID)
            {
                ContextableButton dm = new(PelmerelNetworkStrings.SendDM, () => OpenDm(user), icon: FontAwesome.Solid.Inbox);
                // Inserting at index 1 places Send DM between the title and See Profile rather
                // than at the end.
                items.Insert(1, dm);
                dm.TooltipText = PelmerelNetworkStrings.UserOffline;
                dm.TooltipDesc = PelmerelNetworkStrings.UserOfflineDesc;

                // Mod
                if (IsUserAdmin(OnlineClient.Self) || IsUserMod(OnlineClient.Self))
                {
                    items.Add(new ContextableTitle(
                        IsUserAdmin(OnlineClient.Self) ? PelmerelNetworkStrings.UserAdmin : PelmerelNetworkStrings.UserMod)
                        { Colour = Constants.GameColors.Secondary });
                    // Restrict is enabled only if the target still has View and the caller
                    // outranks them.
                    items.Add(new ContextableButton(PelmerelNetworkStrings.Restrict(user),
                        () => RestrictUser(user),
                        !IsUserRestricted(user) && SelfHasPowerOver(user),
                        icon: FontAwesome.Solid.UserLock));

                    if (IsUserAdmin(OnlineClient.Self))
                    {
                        // Ban doesn't act at once; it opens a second confirmation menu at the same
                        // cursor position, and its Proceed button repeats the same enabled check
                        // before BanUser runs.
                        items.Add(new ContextableButton(PelmerelNetworkStrings.Ban(user),
                            () => GameBase.ShowContextMenu([
                                new ContextableTitle(PelmerelNetworkStrings.BanWarning(user)),
                                new ContextableButton(GlobalStrings.Proceed,
                                    () => BanUser(user),
                                    !IsUserBanned(user) && SelfHasPowerOver(user),
                                    icon: FontAwesome.Solid.Ban) { Colour = Colour4.Red }
                            ], cursorPos),
                            !IsUserBanned(user) && SelfHasPowerOver(user),
                            icon: FontAwesome.Solid.Ban));
                    }

                    // Restore is enabled when the target lacks View or Connect, and only if the
                    // caller outranks them.
                    items.Add(new ContextableButton(PelmerelNetworkStrings.Restore(user),
                        () => RestoreUser(user),
                        (IsUserRestricted(user) || IsUserBanned(user)) && SelfHasPowerOver(user),
                        icon: FontAwesome.Solid.Undo));
                }
            }

            GameBase.ShowContextMenu(items, cursorPos);
        }
        
        /// <summary>
        /// Nothing happens unless the user's ID is in the stored list, so closing a channel that
        /// was never persisted leaves the UI alone. If the channel being closed is the current one,
        /// clicking the first listed channel switches the view before the channel is removed.
        /// </summary>
        public void CloseDm(UserChannel userChan)
        {
            var openchans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
            if (openchans.Contains(userChan.User.ID))
            {
                if (Modules.PelmerelNetwork.ChatView.CurrentChannel == userChan && Modules.PelmerelNetwork.ChatView.Channels.FirstOrDefault() != null)
                {
                    Modules.PelmerelNetwork.ChatView.Channels.FirstOrDefault()!.TriggerClick();
                }
                
                var openChans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
                openChans.Remove(userChan.User.ID);
                // Writing back through Distinct keeps the stored list free of repeated IDs.
                GameConfigManager.SetValue(MainSettings.OpenChannels, JsonConvert.SerializeObject(openChans.Distinct().ToList()));
                
                Modules.PelmerelNetwork.ChatView.OpennedDMs.Remove(userChan);
                Modules.PelmerelNetwork.ChatView.ReloadChannels();
            }
        }

        /// <summary>
        /// Returns null when no user is found, even though the return type isn't marked nullable,
        /// so callers must check for it.
        /// </summary>
        public async Task<UserChannel> GetOrCreateUserChannel(string userID)
        {
            var user = await OnlineClient.GetUser(userID);
            if (user == null) return null!;
            return GetOrCreateUserChannel(user);
        }

        /// <summary>
        /// If the ID is already stored, the existing entry from OpennedDMs is returned, which is
        /// null when that list has no match. Otherwise the new channel is returned at once while
        /// its registration is queued.
        /// </summary>
        public UserChannel GetOrCreateUserChannel(User user)
        {
            var openchans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
            if (openchans.Contains(user.ID))
            {
                return Modules.PelmerelNetwork.ChatView.OpennedDMs.Find(s => s.User.ID == user.ID);
            }

            UserChannel chan = new UserChannel(user);

            // With forceScheduled set to true, the work always runs on the scheduler's next pass,
            // even when called from its own thread. The caller therefore holds the channel before
            // it is in OpennedDMs or the setting.
            Scheduler.Add(() =>
            {
                Modules.PelmerelNetwork.ChatView.OpennedDMs.Add(chan);
                var openChans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
                openChans.Add(user.ID);
                GameConfigManager.SetValue(MainSettings.OpenChannels, JsonConvert.SerializeObject(openChans.Distinct().ToList()));
                Modules.PelmerelNetwork.ChatView.ReloadChannels();
            }, true);
            return chan;
        }

        /// <summary>
        /// The chat view is switched to first so that the channel which gets clicked is visible.
        /// </summary>
        public void OpenDm(User user)
        {
            if (Modules.PelmerelNetwork.CurrentView != View.Chat)
            {
                Modules.PelmerelNetwork.SwitchView(View.Chat);
            }
                
            var openchans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
            if (openchans.Contains(user.ID))
            {
                // This lookup ignores case, while the Contains check above compares IDs exactly.
                UserChannel foundChan = Modules.PelmerelNetwork.ChatView.OpennedDMs.Find(s => string.Equals(s.User.ID, user.ID, StringComparison.InvariantCultureIgnoreCase));
                Modules.PelmerelNetwork.ChatView.ReloadChannels();
                // The click is queued so that it runs after ReloadChannels has rebuilt the list.
                Scheduler.Add(() =>
                {
                    foundChan.TriggerClick();
                }, true);
            }
            else
            {
                var chan = new UserChannel(user);
                // A new channel is added both to the left panel and to OpennedDMs before the ID is
                // persisted, so all three agree before the reload.
                Modules.PelmerelNetwork.ChatView.LeftPanel.Add(chan);
                Modules.PelmerelNetwork.ChatView.OpennedDMs.Add(chan);
                var openChans = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value)!;
                openChans.Add(user.ID);
                GameConfigManager.SetValue(MainSettings.OpenChannels, JsonConvert.SerializeObject(openChans.Distinct().ToList()));
                Modules.PelmerelNetwork.ChatView.ReloadChannels();
                // The click waits 100 ms, giving the reload and panel layout time to settle before
                // the channel is selected.
                Scheduler.AddDelayed(() =>
                {
                    chan.TriggerClick();
                }, 100);
            }
        }
        
        public void RestoreUser(User user)
        {
            // Moderation commands are fire-and-forget: the task is discarded, so failures are
            // never reported to the caller. The target is named through SafeName().
            _ = this.WriteCommand($"/restore {user.SafeName()}");
        }
        
        public void BanUser(User user)
        {
            _ = this.WriteCommand($"/ban {user.SafeName()}");
        }
        
        public void RestrictUser(User user)
        {
            _ = this.WriteCommand($"/restrict {user.SafeName()}");
        }

        /// <summary>
        /// The command is posted to the caller's own direct-message endpoint, built from Self.ID,
        /// as JSON {"content": command}. Authentication is applied before the body is written, and
        /// the response status is not checked.
        /// </summary>
        private async Task WriteCommand(string command)
        {
            DeltaWebRequest req = new DeltaWebRequest(HttpMethod.Post, ApiUris.PushMessageToDirect(this.OnlineClient.Self.ID));
            await this.AuthManager.AuthentifyWebRequest(req);

            req.WriteJson(new
            {
                content = command
            });

            await req.AsyncPerform();
        }

        public async Task BlockUser(User user)
        {
            await this.Overlays.ShowYesNoDialog($"Block {user.Name}", $"Do you want to block {user.Name} ? This will prevent {user.Name} from seeing your activity and you from seeing theirs.");
        }

        /// <summary>
        /// The request is a PUT with a JSON body holding only the follow flag. The returned
        /// relationship is computed from the server's reply, not from the requested value.
        /// </summary>
        public async Task<UserRelationship> FriendUser(User user, bool follow)
        {
            DeltaWebRequest request = new DeltaWebRequest(HttpMethod.Put, ApiUris.UserRelationship(user.ID));
            await AuthManager.AuthentifyWebRequest(request);

            request.WriteJson(new
            {
                follow = follow
            });
            
            await request.AsyncPerform();

            if (!request.Response.IsSuccessStatusCode)
            {
                // Scheduling the error message moves it onto the scheduler's thread, since this
                // code may resume elsewhere after the await.
                Scheduler.Add(() =>
                {
                    Overlays.ShowMessage(ServerStrings.ServerUnknownError, Colour4.Red, 5000);
                });
                return UserRelationship.Unknown;
            }

            var resp = await request.GetJson<SocialsResponse>();
            // The two flags map to four states: following and followed gives Friend, following
            // only gives Following, followed only gives Followed, and neither gives None. For
            // example, is_following false with is_followed true yields Followed.
            return resp.FollowingUser ? resp.FollowedByUser ? UserRelationship.Friend : UserRelationship.Following : resp.FollowedByUser ? UserRelationship.Followed : UserRelationship.None;
        }
        
        /// <summary>
        /// This works like FriendUser but is a read-only GET against the socials endpoint. It
        /// reports failure the same way and returns Unknown.
        /// </summary>
        public async Task<UserRelationship> GetUserRelationship(User user)
        {
            DeltaWebRequest request = new DeltaWebRequest(HttpMethod.Get, ApiUris.UserSocials(user.ID));
            await AuthManager.AuthentifyWebRequest(request);
            
            await request.AsyncPerform();
            
            if (!request.Response.IsSuccessStatusCode)
            {
                Scheduler.Add(() =>
                {
                    Overlays.ShowMessage(ServerStrings.ServerUnknownError, Colour4.Red, 5000);
                });
                return UserRelationship.Unknown;
            }

            var resp = await request.GetJson<SocialsResponse>();
            return resp.FollowingUser ? resp.FollowedByUser ? UserRelationship.Friend : UserRelationship.Following : resp.FollowedByUser ? UserRelationship.Followed : UserRelationship.None;
        }

        /// <summary>
        /// Models the socials reply, mapping its snake_case JSON fields. Only the two follow flags
        /// are read in this class, but every property is marked required.
        /// </summary>
        public class SocialsResponse
        {
            [JsonProperty("following_count")] public required long FollowingCount { get; init; }

            [JsonProperty("followed_count")] public required long FollowedCount { get; init; }
            
            [JsonProperty("is_following")] public required bool FollowingUser { get; init; }
            
            [JsonProperty("is_followed")] public required bool FollowedByUser { get; init; }
        }
    }
}
