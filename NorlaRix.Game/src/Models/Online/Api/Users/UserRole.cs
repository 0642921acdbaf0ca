using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api.Users;

/// <summary>
/// One role held by a user, as listed on a profile. Badges are shown in order of Authority, with
/// LabelKey as their text when the ID has no localised label, on a LabelColour background
/// ("#RRGGBB").
/// </summary>
public class UserRole
{
    [JsonProperty("id")] public int ID { get; set; }

    [JsonProperty("authority")] public int Authority { get; set; }

    [JsonProperty("label_key")] public string LabelKey { get; set; }

    [JsonProperty("label_colour")] public string LabelColour { get; set; }
}
