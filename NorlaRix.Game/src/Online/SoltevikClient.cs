/*
 * Keeps a game client connected to an online service over HTTP: each packet is a POST to
 * General.Gateway with its numeric ID in a "dd-packet" header and a JSON body. A reply body other
 * than "ok" is a server packet that handlePackets routes to the user cache, chat views, alerts or
 * relationship data. Login trades the configured credentials for a token and self ID. Send does
 * nothing while the token is empty, and Update pings when nothing has been sent for 1000 /
 * ServerRate ms. Users are cached under usersLock. GetUser sends a request and polls that cache
 * until handlePackets fills it. Static events refresh avatar and username widgets on login, logout
 * and each received profile.
 */
using NorlaRix.Common.Utils;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Configuration.Tracking;
using osu.Framework.Graphics;
using osu.Framework.Logging;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Numerics;
using System.Web;


namespace NorlaRix.Game.Online
{
    public class SoltevikClient
    {
        /// <summary>
        /// Static, so it is shared by every instance. An empty string means logged out: Send,
        /// GetUser and GetUserRelationship return early while it is empty. Login sets it from the
        /// server's reply.
        /// </summary>
        public static string Token { get; set; } = string.Empty;
        public bool Online { get; set; } = false;
        /// <summary>
        /// Pings per second. Update compares the elapsed time with 1000 / ServerRate using integer
        /// division: 1 gives 1000 ms and 4 gives 250 ms. It must stay above zero because it is a
        /// divisor.
        /// </summary>
        public int ServerRate = 1;
        /// <summary>
        /// Stamped by every Send, pings included, so any outgoing traffic pushes back the next
        /// ping.
        /// </summary>
        public long LastSent = 0;
        /// <summary>
        /// The last status, activity and details sent are stored so the shorter UpdateStatus
        /// overloads can reuse the parts they are not given.
        /// </summary>
        public UserStatus SelfStatus = UserStatus.Online;
        public string SelfActivity = "Idling";
        public string? SelfDetails = null;
        /// <summary>
        /// Users and UserDictionnary hold the same User objects, and the dictionary is keyed by ID.
        /// handlePackets updates both together under usersLock, and all reads go through the
        /// dictionary.
        /// </summary>
        public List<User> Users = new();
        private Dictionary<long, User> UserDictionnary = new Dictionary<long, User>();
        private readonly object usersLock = new object();
        /// <summary>
        /// IDs with a GetUser request in flight. Concurrent GetUser calls for one ID therefore send
        /// a single packet. Guarded by usersLock.
        /// </summary>
        public List<long> RequestingUsers = new List<long>();
        /// <summary>
        /// Set false when a non-ping Send gets no response, and set true again on any response.
        /// </summary>
        public bool ServerResponding { get; private set; } = true;
        /// <summary>
        /// Logout reads this to decide whether to schedule a new Login after 2000 ms. Login sets it
        /// false on any non-OK reply.
        /// </summary>
        public bool WillReconnect { get; internal set; } = false;
        /// <summary>
        /// -1 until a successful login stores the ID from the server's reply.
        /// </summary>
        public long SelfID = -1;

        /// <summary>
        /// The handlers go onto static events, so each new instance adds another set. On login, the
        /// self user is fetched through GetUser and passed to the widgets. On logout, null is
        /// passed instead.
        /// </summary>
        public SoltevikClient()
        {
            OnUserReceive += DynamicAvatar.Reload;
            OnUserReceive += DynamicUsername.Reload;
            OnLoginEvent += async () => DynamicAvatar.ReloadAllSelf(await GetUser(SelfID));
            OnLoginEvent += async () => DynamicUsername.ReloadAllSelf(await GetUser(SelfID));
            OnLogoutEvent += async () => DynamicAvatar.ReloadAllSelf(null);
            OnLogoutEvent += async () => DynamicUsername.ReloadAllSelf(null);
        }

        public static event Action? OnLoginEvent;
        public static event Action? OnLogoutEvent;
        public static event Action<User>? OnUserReceive;

        /// <summary>
        /// Cached user of the logged in user
        /// </summary>
        public User? Self
        {
            // Null until a UserProfile packet for SelfID has been cached, so it is null before
            // login completes.
            get => GetStoredUser(SelfID);
        }

        /// <summary>
        /// Get user from cache, does not query the server for non cached users
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User? GetStoredUser(long id)
        {
            // Locked because handlePackets writes the cache from Send's background tasks while the
            // UI and async callers read it.
            lock (usersLock)
            {
                if (UserDictionnary.ContainsKey(id))
                    return UserDictionnary[id];
                else
                    return null;
            }
        }

        /// <summary>
        /// Sends a packet to the server
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public Task? Send(ClientPacket packet)
        {
            // Returns null instead of a Task when there is no token. The callers here discard the
            // result.
            if (Token == string.Empty) return null;
            // Stamped before the request completes, so Update counts from the moment of sending.
            LastSent = GameBase.UtcTime;
            ddWebRequest req = new ddWebRequest(
                    HttpMethod.Post,
                    General.Gateway
            );
            // The server picks its handler from this numeric packet ID.
            req.SetHeader("dd-packet", ((int)packet.PacketID).ToString());
            req.SetHeader("Content-Type", "application/JSON");
            req.WriteString(JsonConvert.SerializeObject(packet.Content));

            // Pings are left out of the log because Update sends one at every server-rate
            // interval.
            if (packet.PacketID != ClientPackets.Ping)
                Logger.Log($"Packet {packet.PacketID} sent \ncontent : " + JsonConvert.SerializeObject(packet.Content), LoggingTarget.Performance);

            return Task.Run(() =>
            {
                req.Timeout = 1200;
                req.BlockingPerform();

                // A null Response means no reply arrived. Pings are dropped because the next
                // Update tick sends another. Other packets are re-sent through the scheduler every
                // 500 ms for as long as the server stays silent. Each retry re-enters Send, which
                // re-stamps LastSent and re-checks Token.
                if (req.Response == null)
                {
                    if (packet.PacketID == ClientPackets.Ping) return;
                    Logger.Log("Could not reach server to send packet, retrying in 500ms", LoggingTarget.Performance, LogLevel.Error);
                    this.ServerResponding = false;
                    GameBase.Instance.Context.Scheduler.AddDelayed(() => Send(packet), 500);
                    return;
                }


                this.ServerResponding = true;

                string respContent = req.GetString();
                // Error bodies have the form "no:reason". For example, "no:token" splits to
                // "token". A body without that prefix is reported as the server being unreachable.
                switch (req.Response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    default:
                        string err;
                        if (!respContent.StartsWith("no:"))
                        {
                            err = "Server is unreachable";
                        }
                        else
                        {
                            var error = respContent.Split(":")[1];
                            switch (error)
                            {
                                // The server rejected the token. The client goes offline, raises
                                // logout and schedules Login after 2000 ms. Login proceeds because
                                // Online is now false. The empty err suppresses the on-screen
                                // message.
                                case "token":
                                    err = "";
                                    this.Online = false;
                                    OnLogoutEvent.Invoke();
                                    GameBase.Instance.Context.Scheduler.AddDelayed(() => GameBase.Instance.SoltevikClient.Login(), 2000);
                                    break;
                                case "unknown":
                                    err = "a serverside error has occured";
                                    break;
                                default:
                                    err = "an unknown error has occured";
                                    break;
                            }

                            if (err != "")
                                GameBase.Instance.Context.Overlays.ShowMessage(err, Colour4.Red, 5000, null, NotificationSource.System);
                        }

                        // Every non-OK status ends here, so no server packet is handled for it.
                        return;
                }


                // A plain "ok" body carries no packet. Any other body is parsed as a server packet
                // whose type comes from the "soltevik-packet" header.
                if (respContent == "ok") return;
                // The response header "soltevik-packet" holds the server packet type as an
                // integer.
                var pack = new ServerPacket((ServerPackets)int.Parse(req.GetHeader("soltevik-packet")), respContent);
                handlePackets(pack);

                // An immediate ping follows each handled packet. If that ping's reply is another
                // packet, the cycle repeats until the server answers "ok".
                Send(new ClientPacket(ClientPackets.Ping));
            }
            );

        }

        /// <summary>
        /// fetch user from ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="timeoutDelay"></param>
        /// <returns></returns>
        public async Task<User?> GetUser(long id, int timeoutDelay = 1000)
        {
            // Returns a cache hit at once. Otherwise it makes sure one GetUser packet is sent and
            // then polls the cache, which handlePackets fills when the UserProfile reply arrives.
            if (Token == string.Empty) return null;
            if (GetStoredUser(id) != null)
            {
                return GetStoredUser(id);
            }
            else
            {
                bool firstRequest;
                lock (usersLock)
                {
                    // Only the first caller for an ID sends the request. Later callers only poll.
                    firstRequest = !RequestingUsers.Contains(id);
                    if (firstRequest)
                        RequestingUsers.Add(id);
                }
                if (firstRequest)
                {
                    Send(ClientPacket.SingleValuePacket(ClientPackets.GetUser, "id", id));
                }

                // Counts milliseconds in steps of 50. With the default timeoutDelay of 1000, there
                // are at most 20 polls before returning null.
                int timeout = 0;

                while (GetStoredUser(id) == null)
                {
                    timeout += 50;
                    await Task.Delay(50);
                    if (timeout >= timeoutDelay)
                    {
                        // On timeout the ID is released so a later call can send a fresh request.
                        lock (usersLock)
                            RequestingUsers.Remove(id);
                        return null;
                    }
                }

                // The Contains check allows for another waiter having already removed the ID.
                lock (usersLock)
                {
                    if (RequestingUsers.Contains(id))
                        RequestingUsers.Remove(id);
                }

                return GetStoredUser(id);
            }
        }

        /// <summary>
        /// Returns the relationship between self and given user
        /// </summary>
        /// <param name="user"></param>
        /// <param name="timeoutDelay"></param>
        /// <returns></returns>
        public async Task<UserRelationship> GetUserRelationship(User? user, int timeoutDelay = 100)
        {
            // Returns Unknown without a token or user. A relationship already on the user object
            // is returned without a request.
            if (Token == string.Empty || user == null) return UserRelationship.Unknown;
            if (user.RelationShip != UserRelationship.Unknown)
                return user.RelationShip;

            Send(ClientPacket.SingleValuePacket(ClientPackets.GetRelationship, "target", user.ID));

            int timeout = 0;

            // Unlike GetUser, timeout here counts polls, not milliseconds. The default of 100
            // allows up to 100 × 50 ms, about five seconds. The value is set on the cached User by
            // the Relationship case in handlePackets.
            while (GetStoredUser(user.ID).RelationShip == UserRelationship.Unknown)
            {
                timeout++;
                await Task.Delay(50);
                if (timeout >= timeoutDelay)
                {
                    return UserRelationship.Unknown;
                }
            }

            return GetStoredUser(user.ID).RelationShip;
        }

        /// <summary>
        /// Update self status on the server
        /// </summary>
        /// <param name="status"></param>
        /// <param name="activity"></param>
        /// <param name="details"></param>
        public void UpdateStatus(UserStatus status, string activity, string? details = null)
        {
            // Stored first so the overloads that omit a value reuse the current one.
            SelfStatus = status;
            SelfActivity = activity;
            SelfDetails = details;

            var packet = new ClientPacket(ClientPackets.UpdateStatus);
            packet.Add("Status", (int)status);
            packet.Add("Action", activity);
            // A null details value is sent as an empty string, so the key is always present.
            if (details == null)
                packet.Add("Details", "");
            else
                packet.Add("Details", details);

            Send(packet);

            // Rich presence is updated only when the setting is on and a client exists. In Play or
            // Editor, the state shows the current difficulty's artist, title and name, whatever
            // the details argument is.
            if (GameBase.Instance.Context.GameConfigManager.Get<bool>(MainSettings.DiscordRPC) && GameBase.Instance.Context.DiscordRPCClient != null)
            {
                GameBase.Instance.Context.DiscordRPCClient.UpdateDetails(activity);
                if (GameBase.Instance.Context.CurrentMenu == Menu.Play || GameBase.Instance.Context.CurrentMenu == Menu.Editor)
                {
                    var bm = GameBase.Instance.Context.CurrentDiff;
                    GameBase.Instance.Context.DiscordRPCClient.UpdateState($"{bm.General.Artist} - {bm.General.Title} [{bm.General.DiffName}]");
                }
                else
                {
                    GameBase.Instance.Context.DiscordRPCClient.UpdateState("");
                }
            }
        }

        /// <summary>
        /// Update self status on the server
        /// </summary>
        /// <param name="status"></param>
        public void UpdateStatus(UserStatus status) => UpdateStatus(status, SelfActivity, null);
        /// <summary>
        /// Update self status on the server
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="details"></param>
        public void UpdateStatus(string activity, string? details = null) => UpdateStatus(SelfStatus, activity, details);

        /// <summary>
        /// Update self status based on current in game context
        /// </summary>
        public void UpdateStatus()
        {
            string activity;
            string? details = null;
            // Maps the current menu to a fixed activity text. Details are filled only for Play and
            // Ranking, from the current difficulty. The current status is kept.
            switch (GameBase.Instance.Context.CurrentMenu)
            {
                case Menu.MainMenu:
                    activity = "Idling";
                    break;
                case Menu.SongSelect:
                    activity = "Selecting a map";
                    break;
                case Menu.Play:
                    activity = "Playing a map";
                    details = $"{GameBase.Instance.Context.CurrentDiff.General.Artist} - {GameBase.Instance.Context.CurrentDiff.General.Title} [{GameBase.Instance.Context.CurrentDiff.General.DiffName}]";
                    break;
                case Menu.Ranking:
                    activity = "In Rankings";
                    details = $"{GameBase.Instance.Context.CurrentDiff.General.Artist} - {GameBase.Instance.Context.CurrentDiff.General.Title} [{GameBase.Instance.Context.CurrentDiff.General.DiffName}]";
                    break;
                case Menu.Editor:
                    activity = "Editing a map";
                    break;
                default:
                    activity = "Doing something";
                    break;
            }
            UpdateStatus(SelfStatus, activity, details);
        }

        /// <summary>
        /// Pings the server at the server rate
        /// </summary>
        public void Update()
        {
            // Pings only while Online. For example, with ServerRate 2 a ping goes out once more
            // than 500 ms have passed since the last Send.
            if (GameBase.UtcTime - LastSent > 1000 / ServerRate && Online)
            {
                Send(new ClientPacket(ClientPackets.Ping));
            }
        }

        /// <summary>
        /// Tells the server game is offline
        /// </summary>
        public void Exit()
        {
            // Unlike Send, this blocks the calling thread until the request finishes. It sends an
            // empty JSON object and leaves Online and Token unchanged.
            if (!Online) return;
            ddWebRequest req = new ddWebRequest(
                    HttpMethod.Post,
                    General.Gateway
            );
            req.SetHeader("dd-packet", ((int)ClientPackets.Exit).ToString());
            req.SetHeader("Content-Type", "application/JSON");
            req.WriteString("{}");
            req.BlockingPerform();
        }

        /// <summary>
        /// Invalidates the current session token and logs the user out
        /// </summary>
        public void Logout()
        {
            if (!Online) return;
            // Called before Token is cleared, because Send returns without sending once Token is
            // empty.
            Send(new ClientPacket(ClientPackets.Logout));
            Token = string.Empty;
            Online = false;
            OnLogoutEvent?.Invoke();
            if (WillReconnect)
                GameBase.Instance.Context.Scheduler.AddDelayed(() => Login(), 2000);
        }

        /// <summary>
        /// Tries to login to the server with current username and password configs
        /// </summary>
        /// <param name="onSuccess"></param>
        /// <param name="onFail"></param>
        public void Login(Action? onSuccess = null, Action? onFail = null)
        {
            // Does nothing while already Online, so repeated or scheduled calls cannot start a
            // second session.
            if (Online) return;

            var username = GameBase.Instance.Context.GameConfigManager.Get<string>(MainSettings.Username);
            var password = GameBase.Instance.Context.GameConfigManager.Get<string>(MainSettings.Password);

            // The password is read before it is cleared, so this attempt still uses it. Later
            // automatic logins, such as after a token rejection, read an empty password from
            // config when SavePassword is off.
            if (!GameBase.Instance.Context.GameConfigManager.Get<bool>(MainSettings.SavePassword))
            {
                GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.Password, string.Empty);
            }
            // Version and hardware ID go in the URL. The server can answer "version" or "outdated"
            // based on them.
            var urlparams = new Dictionary<string, string>
            {
                { "v", General.Version },
                { "hwid", General.HWID }
            };
            ddWebRequest request = new ddWebRequest(HttpMethod.Post, General.Gateway, urlparams);

            var content = new Dictionary<string, string>
            {
                { "username", username },
                { "password", password }
            };

            request.SetHeader("dd-packet", "1");
            request.WriteString(JsonConvert.SerializeObject(content));

            // The callback runs when the request finishes. A missing Response makes the StatusCode
            // access throw NullReferenceException, which the catch reports as the server being
            // unreachable.
            request.PerformDelegate(() =>
            {
                try
                {
                    string content = request.GetString();

                    switch (request.Response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            break;
                        default:
                            // onFail is called before the reason is parsed. In the "token" case a
                            // retry is then scheduled with the same callbacks, so onSuccess may
                            // still follow.
                            WillReconnect = false;
                            onFail?.Invoke();
                            string err;
                            if (!content.StartsWith("no:"))
                            {
                                err = "Server is unreachable";
                            }
                            else
                            {
                                var error = content.Split(":")[1];
                                switch (error)
                                {
                                    case "arguments":
                                    case "version":
                                    case "outdated":
                                        err = "client is too old to connect to the server, please update the game";
                                        break;
                                    case "password":
                                        err = "Username or password is incorrect";
                                        break;
                                    case "unknown":
                                        err = "a serverside error has occured";
                                        break;
                                    case "token":
                                        // The stale token is cleared and Login is rescheduled at
                                        // once with the same callbacks.
                                        err = "";
                                        Online = false;
                                        Token = "";
                                        GameBase.Instance.Context.Scheduler.Add(() => GameBase.Instance.SoltevikClient.Login(onSuccess, onFail));
                                        break;
                                    default:
                                        err = "an unknown error has occured";
                                        break;
                                }

                                if (err != "")
                                    GameBase.Instance.Context.Overlays.ShowMessage(err, Colour4.Red, 5000, null, NotificationSource.System);
                            }

                            return;
                    };

                    // A successful body is JSON with "tokenString" and "id". Newtonsoft boxes JSON
                    // integers as long, hence the cast.
                    var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
                    Token = (string)json["tokenString"];
                    SelfID = (long)json["id"];
                    // ContinueWith runs whether the self profile arrived or the 1000 ms wait ran
                    // out. Online therefore becomes true even if the self user is still null. The
                    // callbacks and the login event run through the scheduler.
                    GetUser(SelfID, 1000).ContinueWith((x) =>
                    {
                        Online = true;
                        GameBase.Instance.Context.Scheduler.Add(() =>
                        {
                            onSuccess?.Invoke();
                            OnLoginEvent.Invoke();
                        });
                    });
                }
                catch (NullReferenceException)
                {
                    GameBase.Instance.Context.Overlays.ShowMessage("Cannont contact the server", Colour4.Red, 5000, null, NotificationSource.Network);
                    onFail?.Invoke();
                }

            });
        }

        /// <summary>
        /// Intenral router for packets
        /// </summary>
        /// <param name="packet"></param>
        private async void handlePackets(ServerPacket packet)
        {
            // A packet carries either a keyed Content dictionary or a list in IterrableContent, so
            // the log takes whichever is present.
            Logger.Log($"Packet {packet.PacketID} received \ncontent : " + JsonConvert.SerializeObject(packet.Content == null ? packet.IterrableContent : packet.Content), LoggingTarget.Performance);
            switch (packet.PacketID)
            {
                case ServerPackets.Logout:
                    this.Online = false;
                    break;
                case ServerPackets.ServerAlert:
                    string hexColor = (string)packet["hexColor"];
                    // A "#RRGGBB" string is parsed as hex. For example, "#FF8000" becomes
                    // 0xFF8000, giving R 255, G 128, B 0. Alpha is forced to 255 because six hex
                    // digits leave the alpha byte at zero.
                    var tcol = Color.FromArgb(int.Parse(((string)packet["hexColor"]).Replace("#", ""), NumberStyles.HexNumber));
                    Colour4 col = new Colour4(tcol.R, tcol.G, tcol.B, (byte)255);

                    GameBase.Instance.Context.Overlays.ShowMessage((string)packet["message"], col, 5000, null, NotificationSource.Server);

                    break;
                case ServerPackets.UserProfile:

                    // An ID of -1 is skipped without caching, so a GetUser waiting on it ends by
                    // timeout.
                    if ((long)packet["id"] == -1) break;

                    // Missing optional fields fall back to Invisible status, an empty activity and
                    // Standard rank.
                    User user = new User
                    {
                        Online = (long)packet["online"] == 1,
                        ID = (long)packet["id"],
                        Username = (string)packet["username"],
                        AvatarID = (string)packet["avatar"],
                        Status = (UserStatus)(long)packet.Content.GetValueOrDefault("status", (long)UserStatus.Invisible),
                        Activity = (string)packet.Content.GetValueOrDefault("activity", ""),
                        Rank = (UserRank)(long)packet.Content.GetValueOrDefault("rank", (long)UserRank.Standard)
                    };
                    lock (usersLock)
                    {
                        // The list entry is replaced rather than appended twice. The dictionary
                        // indexer overwrites the old entry.
                        Users.RemoveAll(x => x.ID == user.ID);
                        Users.Add(user);
                        UserDictionnary[user.ID] = user;
                    }

                    // Raised outside the lock, so handlers can call GetStoredUser without
                    // contention.
                    OnUserReceive?.Invoke(user);
                    break;
                case ServerPackets.Channels:
                    Dictionary<int, string> channels = new Dictionary<int, string>();
                    foreach (Dictionary<string, object> pack in packet.IterrableContent)
                    {
                        var cid = (long)pack["channel_id"];
                        // IDs above 10^15 are treated as direct-message channels. They are
                        // appended to the OpenChannels config, a JSON list of longs, if absent.
                        // Smaller IDs are public channels passed to ReloadChannels with an int
                        // key.
                        if (cid > 1000000000000000)
                        {
                            string raw = GameBase.Instance.Context.GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value;
                            List<long> dms = JsonConvert.DeserializeObject<List<long>>(raw);
                            if (!dms.Contains(cid)) dms.Add(cid);
                            GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.OpenChannels, JsonConvert.SerializeObject(dms));
                        }
                        else
                        {
                            channels.Add((int)cid, (string)pack["channel_name"]);
                        }
                    }
                    ANMainWindow.Instance.ChatView.ReloadChannels(channels);
                    break;
                case ServerPackets.HistoryMessages:

                    // The work is queued on the scheduler because it changes chat UI state.
                    GameBase.Instance.Context.Scheduler.Add(() =>
                    {
                        foreach (Dictionary<string, object> content in packet.IterrableContent)
                        {
                            // The channel is the other party when the message was addressed to
                            // self, and the target otherwise. With self 5, a message from 9 to 5
                            // goes to channel 9, and so does one from 5 to 9.
                            long chann = (long)content["to"] == GameBase.Instance.SoltevikClient.SelfID ? (long)content["fro"] : (long)content["to"];
                            Message msg = new Message
                            {
                                ChannelID = chann,
                                Content = (string)content["content"],
                                Sender = (long)content["fro"],
                                UnixTime = (long)content["time"]
                            };

                            if (ANMainWindow.Instance.ChatView.Channels.Any(s => s.ChannelId == chann))
                            {
                                UI.Elements.TaskBar.Modules.Chat.Channel? chan = (UI.Elements.TaskBar.Modules.Chat.Channel?)ANMainWindow.Instance.ChatView.Channels.Find(s => s.ChannelId == chann);

                                var isfirst = chan.Messages.Count == 0;
                                // A message is skipped if one with the same content, time and
                                // sender is already there, since history can repeat messages
                                // already shown.
                                if (!chan.Messages.Any(s => s.Content == msg.Content && s.UnixTime == msg.UnixTime && s.Sender == msg.Sender))
                                    chan.Messages.Add(msg);

                                // The channel is marked unread and the window flashes unless that
                                // channel is current in the visible, active chat view.
                                if (ANMainWindow.Instance.ChatView.CurrentChannel != chan || ANMainWindow.Instance.CurrentView != UI.Elements.TaskBar.Modules.PelmerelNetwork.enums.View.Chat || !ANMainWindow.Instance.IsActive)
                                {
                                    chan.Unread();
                                    ANMainWindow.Instance.FlashUnread();
                                }
                            }
                            else if (ANMainWindow.Instance.ChatView.OpennedDMs.Any(s => s.ChannelId == chann))
                            {
                                Channel? chan = ANMainWindow.Instance.ChatView.OpennedDMs.Find(s => s.ChannelId == chann);

                                var isfirst = chan.Messages.Count == 0;
                                if (!chan.Messages.Any(s => s.Content == msg.Content && s.UnixTime == msg.UnixTime && s.Sender == msg.Sender))
                                    chan.Messages.Add(msg);

                                if (ANMainWindow.Instance.ChatView.CurrentChannel != chan || ANMainWindow.Instance.CurrentView != UI.Elements.TaskBar.Modules.PelmerelNetwork.enums.View.Chat || !ANMainWindow.Instance.IsActive)
                                {
                                    chan.Unread();
                                    ANMainWindow.Instance.FlashUnread();
                                }
                            }
                        }
                        // After any history arrives, PerformActive is called on the current
                        // channel.
                        if (packet.IterrableContent.Count > 0) ANMainWindow.Instance.ChatView.CurrentChannel.PerformActive();
                    });

                    break;
                case ServerPackets.Message: // handle received message
                    long time = (long)packet["time"];
                    long sender = (long)packet["fro"];
                    // The channel is derived as in HistoryMessages. Unlike history, live messages
                    // are added without a duplicate check.
                    long channel = (long)packet["to"] == GameBase.Instance.SoltevikClient.SelfID ? (long)packet["fro"] : (long)packet["to"];

                    string content = (string)packet["content"];
                    Message message = new Message
                    {
                        ChannelID = channel,
                        Content = content,
                        Sender = sender,
                        UnixTime = time
                    };
                    if (ANMainWindow.Instance.ChatView.Channels.Any(s => s.ChannelId == channel))
                    {
                        UI.Elements.TaskBar.Modules.Chat.Channel? chan = (UI.Elements.TaskBar.Modules.Chat.Channel?)ANMainWindow.Instance.ChatView.Channels.Find(s => s.ChannelId == channel);

                        chan.Messages.Add(message);

                        User? self = Self;
                        // A toast is shown when someone else's message contains the own username,
                        // case-insensitively, or when the channel ID equals SelfID.
                        if ((self != null && message.Content.ToLower().Contains(self.Username.ToLower()) && message.Sender != SelfID) || message.ChannelID == SelfID)
                        {
                            // The sender's profile is fetched off the handler. Clicking the toast
                            // shows the task bar, toggles the network button and opens this
                            // channel.
                            TaskUtils.LongRun(async () =>
                            {
                                User? sendingU = await GetUser(message.Sender);
                                GameBase.Instance.Context.Overlays.ShowMessage(sendingU, message, 5000f, () =>
                                {
                                    GameBase.Instance.Context.TaskBar.Show();
                                    GameBase.Instance.Context.TaskBar.PelmerelNetworkButton.Toggle();
                                    ANMainWindow.Instance.ChatView.SetChannelActive(chan);
                                });
                            });
                        }

                        // The unread path applies when the channel is not on screen. Otherwise the
                        // message is rendered on the scheduler.
                        if (ANMainWindow.Instance.ChatView.CurrentChannel != chan || ANMainWindow.Instance.CurrentView != UI.Elements.TaskBar.Modules.PelmerelNetwork.enums.View.Chat || !ANMainWindow.Instance.IsActive)
                        {
                            chan.Unread();
                            ANMainWindow.Instance.FlashUnread();
                        }
                        else
                        {
                            GameBase.Instance.Context.Scheduler.Add(() =>
                            {
                                var chatMessageLasts = ANMainWindow.Instance.ChatView.MainContainer.Where((s) => s is UI.Elements.TaskBar.Modules.Chat.MessageSprite).OrderByDescending(s => ((UI.Elements.TaskBar.Modules.Chat.MessageSprite)s).Message.UnixTime).FirstOrDefault() as UI.Elements.TaskBar.Modules.Chat.MessageSprite;
                                // The newest sprite absorbs the message if the sender matches and
                                // the times differ by less than 600. For example, 1000 and 1300
                                // differ by 300, so they merge. The Contains check stops the same
                                // message merging twice.
                                if (chatMessageLasts != null && Math.Abs(chatMessageLasts.Message.UnixTime - message.UnixTime) < 600 && chatMessageLasts.Message.Sender == message.Sender)
                                {
                                    if (!chatMessageLasts.MergedMessages.Contains(message))
                                    {
                                        chatMessageLasts.ParseNewText(message.Content);
                                        chatMessageLasts.MergedMessages.Add(message);
                                    }
                                }
                                else
                                {
                                    UI.Elements.TaskBar.Modules.Chat.MessageSprite toAdd = new UI.Elements.TaskBar.Modules.Chat.MessageSprite(message);
                                    ANMainWindow.Instance.ChatView.MainContainer.Add(toAdd);
                                }

                                // Scrolling waits 20 ms so the added or extended sprite is laid
                                // out first.
                                GameBase.Instance.Context.Scheduler.AddDelayed(() => ANMainWindow.Instance.ChatView.MainContainer.ScrollToEnd(), 20);
                            });
                        }
                    }
                    else
                    {
                        // An unknown channel is treated as a new direct message from that user. A
                        // UserChannel is created, shown, added to OpennedDMs and saved to
                        // OpenChannels with duplicates removed. The channels are then reloaded and
                        // marked unread. Nothing happens if the profile cannot be fetched.
                        GameBase.Instance.SoltevikClient.GetUser(channel).ContinueWith(async (x) =>
                        {
                            if (x.Result == null) return;

                            var chan = new UI.Elements.TaskBar.Modules.Chat.UserChannel(x.Result);
                            Context.Ctx.Scheduler.Add(() => ANMainWindow.Instance.ChatView.LeftPanel.Add(chan));
                            ANMainWindow.Instance.ChatView.OpennedDMs.Add(chan);
                            string raw = GameBase.Instance.Context.GameConfigManager.GetBindable<string>(MainSettings.OpenChannels).Value;
                            List<long> dms = JsonConvert.DeserializeObject<List<long>>(raw);
                            dms.Add(channel);
                            GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.OpenChannels, JsonConvert.SerializeObject(dms.Distinct().ToList()));
                            await ANMainWindow.Instance.ChatView.ReloadChannels();

                            chan.Unread();
                            ANMainWindow.Instance.FlashUnread();
                        });
                    }

                    break;
                case ServerPackets.OnlineUsers:
                    // Keys are user IDs as strings. Each GetUser is waited on in turn, blocking
                    // this handler for up to 1000 ms per uncached user.
                    foreach (string userID in packet.Content.Keys)
                    {
                        long id = long.Parse(userID);
                        GetUser(id).Wait();
                    }
                    break;
                case ServerPackets.Relationship:
                    // A relationship about self is ignored. Otherwise it is set on the cached User
                    // object, which GetUserRelationship polls.
                    var rel = (long)packet["relation"];
                    long relTo = (long)packet["user"];
                    if (relTo == SelfID) return;
                    GetUser(relTo).ContinueWith((s) =>
                    {
                        if (s.Result == null) return;
                        s.Result.RelationShip = (UserRelationship)rel;
                    });
                    break;
                // Login packets need no handling here.
                case ServerPackets.Login:
                    break;
            }
        }

        /// <summary>
        /// Use this when the assesment request timing out
        /// </summary>
        public void InvokeLoginEvents()
        {
            // Raises the login handlers without contacting the server, so the self avatar and
            // username widgets reload from the current SelfID.
            OnLoginEvent?.Invoke();
        }
    }
}
