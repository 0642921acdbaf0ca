using NorlaRix.Common.Enums.Online;
using Newtonsoft.Json;

namespace NorlaRix.Common.Server.Users;

/// <summary>
/// What a user shows to others: their status and, when shared, what they are doing. OnChange is
/// raised after any of these values is set to a different value.
/// </summary>
public class UserOnlinePresence
{
    private UserStatus _status;
    private string? _activity;
    private string? _details;
    private long _beatmapActivity = -1;

    public event Action<UserOnlinePresence>? OnChange;

    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("status")]
    public UserStatus Status
    {
        get => _status;
        set => Set(ref _status, value);
    }

    /// <summary>
    /// What the user is doing, e.g. playing or editing.
    /// </summary>
    [JsonProperty("activity")]
    public string? Activity
    {
        get => _activity;
        set => Set(ref _activity, value);
    }

    [JsonProperty("details")]
    public string? Details
    {
        get => _details;
        set => Set(ref _details, value);
    }

    /// <summary>
    /// The online id of the beatmap being played, -1 for none.
    /// </summary>
    [JsonProperty("beatmap_activity")]
    public long BeatmapActivity
    {
        get => _beatmapActivity;
        set => Set(ref _beatmapActivity, value);
    }

    private void Set<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        OnChange?.Invoke(this);
    }
}
