/*
 * Builds the three-column chat panel in Load, then fills it per online session in LoadOnline.
 * Channels, OpennedDMs and UserProfiles are the lists the panel is built from: ReloadChannels
 * makes LeftPanel match the first two, and ReloadUsers with SortUsers keeps _userList and the
 * online counter matching the third. Network work runs on background tasks, and every change to
 * drawables goes back through Schedule. Update lays the messages out again on each frame.
 * SendMessage picks the route by channel type: the REST API for direct messages, the SignalR hub
 * for public channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Packets.Users;
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.Online.SignalR;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements.UserSearch.Sources;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;

/// <summary>
/// The chat: the signed-in user, their status and the channels on the left, the messages of the
/// active channel with the message box in the middle, the followed users on the right.
/// </summary>
public partial class ChatView : Container
{
    [Resolved]
    private OnlineClient OnlineClient { get; set; } = null!;

    [Resolved]
    private SignalRClient SignalRClient { get; set; } = null!;

    [Resolved]
    private AuthManager AuthManager { get; set; } = null!;

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;

    /// <summary>
    /// Public channels fetched from ApiUris.ChatChannels in LoadOnline. ReloadChannels lists them
    /// before the direct messages.
    /// </summary>
    public List<Channel> Channels { get; } = new();

    /// <summary>
    /// Direct-message channels. LoadOnline reopens them from the user IDs stored in
    /// MainSettings.OpenChannels.
    /// </summary>
    public List<UserChannel> OpennedDMs { get; } = new();

    /// <summary>
    /// Holds one entry per followed user plus the signed-in user, with each entry also added to
    /// _userList. ReloadUsers replaces an entry for a known ID, so an ID appears at most once.
    /// </summary>
    public List<UserProfile> UserProfiles { get; } = new();

    /// <summary>
    /// Null until a channel is chosen, and set back to null by every LoadOnline.
    /// </summary>
    public Channel? CurrentChannel { get; private set; }

    /// <summary>
    /// The channel list; channels added here are placed by ReloadChannels.
    /// </summary>
    public ScrollableSection LeftPanel { get; private set; } = null!;

    /// <summary>
    /// The messages of the active channel, stacked by Update in time order.
    /// </summary>
    public ScrollableSection MainContainer { get; private set; } = null!;

    public Container MessageBox { get; private set; } = null!;

    public SpriteText OnlineCounter { get; private set; } = null!;

    /// <summary>
    /// Whether the message box sends; set once a channel is shown.
    /// </summary>
    public bool IsWritable { get; set; }

    private ScrollableSection _userList = null!;
    private ChatTextBox _textBox = null!;
    private SpriteText _placeholder = null!;

    public ChatView()
    {
        Width = 1730;
        Height = 950;
        Alpha = 0;
        // Anchored to the parent's right edge. Inside the 1800-wide ANMainWindow this leaves its
        // 70-wide button strip uncovered.
        Anchor = Origin = Anchor.CentreRight;
        Masking = true;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        var statusDropDown = new StatusDropDown<UserStatus>(new Dictionary<LocalisableString, UserStatus>
        {
            { PelmerelNetworkStrings.StatusOnline, UserStatus.Online },
            { PelmerelNetworkStrings.StatusAway, UserStatus.Away },
            { PelmerelNetworkStrings.StatusOccupied, UserStatus.Occupied },
            { PelmerelNetworkStrings.StatusInvisible, UserStatus.Invisible },
        }, PelmerelNetworkStrings.Status)
        {
            RelativeSizeAxes = Axes.X,
            Width = 0.9f,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 155,
            Depth = -1
        };
        // Stores the chosen status on the local presence, then sends it without awaiting the
        // result.
        statusDropDown.OnChange += () =>
        {
            OnlineClient.SelfPresence.Status = statusDropDown.Selected;
            _ = OnlineClient.SetPresence();
        };

        var smartSelectionMenu = new SmartSelectionMenu
        {
            Width = 1060,
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.BottomLeft,
            X = 10,
            Y = -75,
            Depth = -2
        };

        // With CommitOnFocusLost off, clicking away from the box does not send the message.
        _textBox = new ChatTextBox
        {
            SmartSelectionMenu = smartSelectionMenu,
            Width = 1040,
            Height = 50,
            X = 10,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            PlaceholderText = PelmerelNetworkStrings.SendMessage,
            BackgroundColour = GameColors.Background,
            CommitOnFocusLost = false
        };
        // Pressing Enter and clicking the Send button both go through SendMessage, so both get the
        // same checks.
        _textBox.OnCommit += (_, _) => SendMessage();

        // Column widths 300 + 1180 + 250 add up to the view's 1730 width, and the X offsets 300
        // and 1480 follow from them.
        Children = new Drawable[]
        {
            // Left column: self, status, channels.
            new Container
            {
                Width = 300,
                RelativeSizeAxes = Axes.Y,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground1,
                        Depth = 1
                    },
                    new SelfProfile(),
                    statusDropDown,
                    LeftPanel = new ScrollableSection(Direction.Vertical)
                    {
                        RelativeSizeAxes = Axes.X,
                        Y = 220,
                        Height = 730
                    }
                }
            },
            // Middle: messages and the message box.
            new Container
            {
                X = 300,
                Width = 1180,
                RelativeSizeAxes = Axes.Y,
                Children = new Drawable[]
                {
                    MainContainer = new ScrollableSection(Direction.Vertical)
                    {
                        RelativeSizeAxes = Axes.X,
                        Height = 870
                    },
                    _placeholder = new SpriteText
                    {
                        Text = PelmerelNetworkStrings.ClickOnChannel,
                        Font = new FontUsage("Varela", 30),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Alpha = 0.5f
                    },
                    MessageBox = new Container
                    {
                        RelativeSizeAxes = Axes.X,
                        Height = 80,
                        Anchor = Anchor.BottomLeft,
                        Origin = Anchor.BottomLeft,
                        Alpha = 0,
                        Children = new Drawable[]
                        {
                            new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = GameColors.Foreground2,
                                Depth = 1
                            },
                            _textBox,
                            new UIButton(PelmerelNetworkStrings.Send, new Vector2(-10, 0), new Vector2(110, 50), GameColors.Secondary, SendMessage,
                                Anchor.CentreRight, Anchor.CentreRight)
                        }
                    },
                    smartSelectionMenu
                }
            },
            // Right column: followed users.
            new Container
            {
                X = 1480,
                Width = 250,
                RelativeSizeAxes = Axes.Y,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground1,
                        Depth = 1
                    },
                    OnlineCounter = new SpriteText
                    {
                        Text = PelmerelNetworkStrings.OnlineFriendsCount(0),
                        Font = new FontUsage("Varela", 25),
                        X = 5,
                        Y = 10
                    },
                    _userList = new ScrollableSection(Direction.Vertical)
                    {
                        RelativeSizeAxes = Axes.X,
                        Y = 50,
                        Height = 900,
                        X = 5
                    }
                }
            }
        };

        // Each full connection resets and reloads the chat. Schedule runs LoadOnline on this
        // drawable's update thread.
        OnlineClient.FullConnected += user => Schedule(() => LoadOnline(user));
        // Static event. Dispose removes this handler again.
        SignalRHandlers.UserPresenceReceived += OnUserPresence;

        // If the session was already up before this view loaded, FullConnected has already fired,
        // so the load happens here instead.
        if (OnlineClient.ClientLiveConnected && OnlineClient.Self != null)
            LoadOnline(OnlineClient.Self);
    }

    protected override void Update()
    {
        base.Update();

        // Messages stack in time order under the history marker or the load-more button.
        float y = 0;
        // Anything that is not a MessageSprite sorts as DateTime.MinValue, which puts it above
        // every message. OrderBy is stable, so several such items keep their child order.
        foreach (var drawable in MainContainer.OrderBy(s => s is MessageSprite m ? m.Message.DateTime : DateTime.MinValue))
        {
            y += drawable.Margin.Top;
            drawable.Y = y;
            // Each item is placed below the previous one with a 10 px gap plus its margins. Two
            // 40-high items with no margins get Y 0 and Y 50.
            y += drawable.DrawHeight + drawable.Margin.Bottom + 10;
        }
    }

    /// <summary>
    /// Shows the channel in the middle and marks it in the list.
    /// </summary>
    public void SetChannelActive(Channel channel)
    {
        // The previous channel is unmarked before the new one is stored, so only one channel shows
        // as active.
        CurrentChannel?.SetActive(false);
        CurrentChannel = channel;
        channel.SetActive(true);
        _placeholder.Alpha = 0;
        channel.PerformActive();
    }

    /// <summary>
    /// Brings the list in line with Channels and OpennedDMs: adds the missing ones, removes the
    /// closed ones, then places public channels first and direct messages after.
    /// </summary>
    public void ReloadChannels()
    {
        // Concatenation order decides placement: public channels first, then direct messages, in
        // list order.
        var all = Channels.Concat(OpennedDMs).ToList();

        // ToList takes a snapshot first, so LeftPanel is not changed while its own sequence is
        // being enumerated. Removed channels are also disposed.
        foreach (var closed in LeftPanel.OfType<Channel>().Where(s => !all.Contains(s)).ToList())
            LeftPanel.Remove(closed, true);

        var y = 5f;
        foreach (var channel in all)
        {
            // Adds only channels not already in the panel, so repeated calls do not add
            // duplicates.
            if (!LeftPanel.Contains(channel))
                LeftPanel.Add(channel);

            channel.Y = y;
            // Starts at 5 with a 5 gap. Three 40-high channels land at Y 5, 50 and 95.
            y += channel.Height + 5;
        }
    }

    /// <summary>
    /// Adds the user to the followed list, or refreshes their entry.
    /// </summary>
    public void ReloadUsers(User user)
    {
        // Matches by user ID, so a refreshed User object replaces the old entry instead of adding
        // a second one.
        var existing = UserProfiles.FirstOrDefault(s => s.User.ID == user.ID);
        if (existing != null)
        {
            // Expire removes the old drawable from _userList as well as from the list.
            existing.Expire();
            UserProfiles.Remove(existing);
        }

        // Gives a user without presence an empty one, so SortUsers and the online count can read
        // Status.
        user.Presence ??= new UserOnlinePresence();

        var profile = new UserProfile(user);
        UserProfiles.Add(profile);
        _userList.Add(profile);

        SortUsers();
    }

    /// <summary>
    /// Online users first, 55 apart. The signed-in user is in the list and left out of the count.
    /// </summary>
    private void SortUsers()
    {
        // The signed-in user is always added by LoadOnline and is otherwise counted. With three
        // non-offline entries including self, the counter shows 2.
        OnlineCounter.Text = PelmerelNetworkStrings.OnlineFriendsCount(UserProfiles.Count(s => s.User.Presence.Status != UserStatus.Offline) - 1);

        var i = 0;
        // Sorts by the enum value of Status, highest first. Entries are then placed at 0, 55, 110
        // and so on.
        foreach (var item in UserProfiles.OrderByDescending(s => s.User.Presence.Status))
        {
            item.Y = i;
            i += 55;
        }
    }

    /// <summary>
    /// Raised by the SignalR handlers. Schedule moves the lookup and the redraw onto the update
    /// thread.
    /// </summary>
    private void OnUserPresence(UserPresencePacket packet)
    {
        Schedule(() =>
        {
            // The packet carries the ID as a string, so the numeric ID is compared in its string
            // form.
            var profile = UserProfiles.FirstOrDefault(s => s.User.ID.ToString() == packet.UserId);
            // Presence for users not in the list, or packets without presence, are ignored.
            if (profile == null || packet.Presence == null)
                return;

            profile.Reload(packet.Presence);
            SortUsers();
        });
    }

    /// <summary>
    /// Fills the chat for a new session: public channels, the direct messages left open last time,
    /// the signed-in user and those they follow.
    /// </summary>
    private void LoadOnline(User self)
    {
        // Clears everything from the last session first, so a reconnect does not mix old and new
        // channels, messages or users.
        CurrentChannel = null;
        IsWritable = false;
        MessageBox.Alpha = 0;
        _placeholder.Alpha = 0.5f;
        MainContainer.Clear();
        Channels.Clear();
        OpennedDMs.Clear();
        ReloadChannels();
        // Expire removes the old entries from _userList before the list is emptied.
        UserProfiles.ForEach(s => s.Expire());
        UserProfiles.Clear();
        // The signed-in user goes in first. SortUsers subtracts one from the online count to leave
        // this entry out.
        ReloadUsers(self);

        // The setting holds a JSON list of user IDs. A JSON null gives an empty list.
        var openChannels = JsonConvert.DeserializeObject<List<string>>(GameConfigManager.Get<string>(MainSettings.OpenChannels)) ?? new List<string>();

        Task.Run(async () =>
        {
            var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.ChatChannels);
            await AuthManager.AuthentifyWebRequest(request);
            // A null answer is treated as no channels, so the list stays empty.
            var channels = await request.GetJson<Dictionary<string, object>[]>(false) ?? [];

            Schedule(() =>
            {
                foreach (var channel in channels)
                    Channels.Add(new Channel(channel["name"].ToString()!, Convert.ToInt32(channel["id"])));
                ReloadChannels();
            });

            // Users are fetched one at a time, and each one is added and placed as soon as it
            // resolves. IDs that resolve to no user are skipped.
            foreach (var id in openChannels)
            {
                var user = await OnlineClient.GetUser(id);
                if (user == null)
                    continue;

                Schedule(() =>
                {
                    OpennedDMs.Add(new UserChannel(user));
                    ReloadChannels();
                });
            }

            var friends = await new UserSearchSource().Search(string.Empty, 100, true, 0, 0, AuthManager) ?? [];

            Schedule(() =>
            {
                // The signed-in user is skipped here because LoadOnline has already added them.
                foreach (var friend in friends.Where(s => s.ID != self.ID))
                    ReloadUsers(friend);
            });
        });
    }

    /// <summary>
    /// Sends the box's text to the active channel: through the hub for a public channel, as a
    /// direct message for a user channel. The message shows when the server sends it back.
    /// </summary>
    private void SendMessage()
    {
        var content = _textBox.Text;

        // The text box is cleared only after these checks pass. A send that is refused keeps what
        // the user typed.
        if (!IsWritable || CurrentChannel == null || string.IsNullOrWhiteSpace(content))
            return;

        _textBox.Text = string.Empty;
        _textBox.TakeFocus();

        // Direct message: the ID is copied out before the task starts, and the message is POSTed
        // to the REST API without waiting for the answer.
        if (CurrentChannel is UserChannel userChannel)
        {
            var userId = userChannel.User.ID;
            Task.Run(async () =>
            {
                var request = new DeltaWebRequest(HttpMethod.Post, ApiUris.PushMessageToDirect(userId));
                await AuthManager.AuthentifyWebRequest(request);
                request.WriteJson(new { content });
                await request.AsyncPerform();
            });
            return;
        }

        // Public message: sent to the hub as a PublicMessage packet, and not awaited.
        _ = SignalRClient.SendPacket(new PublicMessage { ChannelID = CurrentChannel.ChannelId, Content = content });
    }

    protected override void Dispose(bool isDisposing)
    {
        // The event is static, so unsubscribing keeps it from calling into a view that has been
        // disposed.
        SignalRHandlers.UserPresenceReceived -= OnUserPresence;
        base.Dispose(isDisposing);
    }
}
