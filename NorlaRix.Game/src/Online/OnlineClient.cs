using System;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Server.Packets.Users;
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online.SignalR;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osu.Framework.Threading;

namespace NorlaRix.Game.Online;

/// <summary>
/// The signed-in session: login state, the signed-in user, their presence and the live
/// connection to the hub. State properties change at once; the events are raised on the update
/// thread afterwards, so handlers read the current state rather than trust their argument.
/// </summary>
public class OnlineClient : IDependencyInjectionCandidate
{
    [Resolved]
    private AuthManager AuthManager { get; set; } = null!;

    [Resolved]
    private SignalRClient SignalRClient { get; set; } = null!;

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    [Resolved]
    private ScreenStack ScreenStack { get; set; } = null!;

    [Resolved]
    private Scheduler Scheduler { get; set; } = null!;

    public LoginState LoginState { get; private set; } = LoginState.Offline;

    /// <summary>
    /// The signed-in user, or null while logged out.
    /// </summary>
    public User? Self { get; private set; }

    /// <summary>
    /// Whether the user is signed in and the hub connection is up.
    /// </summary>
    public bool ClientLiveConnected => LoginState == LoginState.Online;

    /// <summary>
    /// The presence sent for the signed-in user. Change it, then call SetPresence.
    /// </summary>
    public UserOnlinePresence SelfPresence { get; private set; } = new();

    /// <summary>
    /// Whether the activity (what is being played or done) is shared with others, or only the
    /// status. Kept in the settings.
    /// </summary>
    public bool ShowPresence
    {
        get => GameConfigManager.Get<bool>(MainSettings.SharePresence);
        set => GameConfigManager.SetValue(MainSettings.SharePresence, value);
    }

    public event Action<LoginState>? LoginStateChanged;

    public event Action<UserOnlinePresence>? SelfPresenceChanged;

    /// <summary>
    /// Raised when the user is signed in and the hub connection is up.
    /// </summary>
    public event Action<User>? FullConnected;

    /// <summary>
    /// Raised when the signed-in user has been fetched from the server, before the hub
    /// connection.
    /// </summary>
    public event Action<User>? StorageConnected;

    /// <summary>
    /// Raised when a session ends: logout, an invalid session or a lost connection.
    /// </summary>
    public event Action? Disconnected;

    [BackgroundDependencyLoader]
    private void Load()
    {
        // The last chosen status comes back with the next session.
        if (Enum.TryParse(GameConfigManager.Get<string>(MainSettings.LastStatus), true, out UserStatus status))
            SelfPresence.Status = status;

        AuthManager.SessionClosing += _ => EndSession();
        SignalRClient.Reconnecting += () =>
        {
            if (LoginState == LoginState.Online)
                SetLoginState(LoginState.Connecting);
        };
        SignalRClient.Reconnected += () =>
        {
            if (Self == null)
                return;
            SetLoginState(LoginState.Online);
            _ = SetPresence();
        };
        SignalRClient.Closed += EndSession;
    }

    /// <summary>
    /// Restores the session from the stored refresh token, if there is one and the server
    /// accepts it; otherwise the client stays logged out.
    /// </summary>
    public async Task WakeUp()
    {
        if (LoginState != LoginState.Offline)
            return;

        SetLoginState(LoginState.Connecting);
        if (await AuthManager.HasValidAuth())
            await Connect();
        else
            SetLoginState(LoginState.Offline);
    }

    /// <summary>
    /// Signs the user in through the browser, then connects.
    /// </summary>
    public async Task UserLogin()
    {
        if (LoginState != LoginState.Offline)
            return;

        SetLoginState(LoginState.Connecting);
        if (await AuthManager.AuthentifyUser())
            await Connect();
        else
            SetLoginState(LoginState.Offline);
    }

    /// <summary>
    /// Ends the session on the server and here.
    /// </summary>
    public void Logout()
    {
        // AuthManager raises SessionClosing, which ends the session here.
        AuthManager.UserLogout();
    }

    /// <summary>
    /// Fetches a user from the server.
    /// </summary>
    /// <returns>The user, or null when not found or not reachable.</returns>
    public Task<User?> GetUser(string id) => new DeltaWebRequest(HttpMethod.Get, ApiUris.User(id)).GetJson<User>(false);

    /// <summary>
    /// Works out the activity from the current screen.
    /// </summary>
    public Task DeterminePresence()
    {
        void set(LocalisableString activity, long beatmap = -1)
        {
            SelfPresence.Activity = activity.ToString();
            SelfPresence.BeatmapActivity = beatmap;
        }

        switch (ScreenStack.CurrentScreen)
        {
            // A replay or an autoplay sets its own activity (who is being watched) as it starts.
            case Player player when player.IsReplay || player.Score.UserID == "auto":
                break;

            case Player:
                set(ServerStrings.StatusPlaying, MapManager.CurrentDiff?.BeatmapId ?? -1);
                break;

            case Ranking:
                set(ServerStrings.StatusRanking);
                break;

            case EditorSelection:
            case Editor:
                set(ServerStrings.StatusEditing);
                break;

            case SongSelection:
                set(ServerStrings.StatusSelecting);
                break;

            default:
                set(ServerStrings.StatusIdling);
                break;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps the status for the next session and sends the presence to the hub, without the
    /// activity when ShowPresence is off. Nothing is sent while not connected.
    /// </summary>
    public async Task SetPresence()
    {
        GameConfigManager.SetValue(MainSettings.LastStatus, Enum.GetName(SelfPresence.Status)!.ToLowerInvariant());

        if (!ClientLiveConnected || Self == null)
            return;

        string id = Self.ID;
        SelfPresence.UserId = id;
        var sent = ShowPresence
            ? SelfPresence
            : new UserOnlinePresence { UserId = id, Status = SelfPresence.Status };

        await SignalRClient.SendPacket(new UserPresencePacket { UserId = id, Presence = sent });
    }

    /// <summary>
    /// Takes a presence the server sent for the signed-in user.
    /// </summary>
    public void SelfStatusChanged(UserPresencePacket packet)
    {
        if (Self == null || packet.Presence == null)
            return;

        SelfPresence.Status = packet.Presence.Status;
        Self.Presence = SelfPresence;
        Raise(() => SelfPresenceChanged?.Invoke(SelfPresence));
    }

    private async Task Connect()
    {
        var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.User("me"));
        User? user = await AuthManager.AuthentifyWebRequest(request) ? await request.GetJson<User>(false) : null;
        if (user == null)
        {
            SetLoginState(LoginState.Offline);
            return;
        }

        Self = user;
        Self.Presence = SelfPresence;
        Raise(() => StorageConnected?.Invoke(user));

        if (!await SignalRClient.ConnectAsync())
        {
            EndSession();
            return;
        }

        SetLoginState(LoginState.Online);
        Raise(() => FullConnected?.Invoke(user));

        await DeterminePresence();
        await SetPresence();
    }

    /// <summary>
    /// Forgets the session here and closes the hub connection.
    /// </summary>
    private void EndSession()
    {
        if (LoginState == LoginState.Offline && Self == null)
            return;

        _ = SignalRClient.StopAsync();
        Self = null;
        SetLoginState(LoginState.Offline);
        Raise(() => Disconnected?.Invoke());
    }

    private void SetLoginState(LoginState state)
    {
        if (LoginState == state)
            return;

        LoginState = state;
        Raise(() => LoginStateChanged?.Invoke(state));
    }

    private void Raise(Action action) => Scheduler.Add(action);
}
