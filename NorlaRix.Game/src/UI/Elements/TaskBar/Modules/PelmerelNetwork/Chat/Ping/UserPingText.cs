/*
 * Shows a user mention as bold "@id" text, fetches that user from the web API and swaps in their
 * name once it arrives. Hovering fades to a stronger colour and back. The fetched user also
 * supplies a profile card as the custom tooltip, so no tooltip exists before the request
 * completes.
 */
using System.Net.Http;

using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.Utils;

using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Ping;

public partial class UserPingText : SpriteText, IHasTooltip
{
    public override bool HandlePositionalInput => true;
    public string ID { get; }
    private User User { get; set; }

    public UserPingText(string id)
    {
        ID = id;
        // Placeholder until the fetched name replaces it.
        Text = "@" + id;
    }

    [BackgroundDependencyLoader]
    private void load()
    {
        Font = new FontUsage("Varela", 20, "Bold");
        Colour = GameColors.Tertiary;

        DeltaWebRequest req = new(HttpMethod.Get, ApiUris.User(ID));
        req.GetJson<User>().ContinueWith(s =>
        {
            User = s.Result;
            // The continuation runs off the update thread, so the text change is scheduled back
            // onto this drawable.
            Schedule(() =>
            {
                Text = "@" + User.Name;
            });
        });
    }

    protected override bool OnHover(HoverEvent e)
    {
        base.OnHover(e);

        // Fades over 100 ms; hover lost reverses it.
        this.FadeColour(GameColors.TertiaryIntense, 100);

        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        base.OnHoverLost(e);

        this.FadeColour(GameColors.Tertiary, 100);
    }

    public LocalisableString? TooltipText => null;
    public LocalisableString? TooltipDesc => null;

    public Drawable CustomTooltip
    {
        get
        {
            // Stays null until the request completes, so hovering earlier shows nothing.
            if (User != null)
                return new SmallProfile(User);

            return null;
        }
    }
}
