/*
 * Shows the signed-in user's own profile card at the top of the chat panel and rebuilds it
 * whenever the online client reports a full connection or a change to the user's own presence.
 * Both event handlers go through Schedule, so the rebuild runs on this drawable's update thread
 * rather than on the thread that raised the event. If the client is already live when loading
 * finishes, the card is built at once, because the connect event has already passed.
 */
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osu.Framework.Threading;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;

public class SelfProfile : Container
{
    [Resolved]
    private OnlineClient OnlineClient { get; set; }

    /// <summary>
    /// Fills the parent's width at a fixed 150 units of height, pinned to the top centre.
    /// </summary>
    public SelfProfile()
    {
        RelativeSizeAxes = Axes.X;
        Width = 1f;
        Height = 150;
        Anchor = Anchor.TopCentre;
        Origin = Anchor.TopCentre;
    }

    public SpriteText UserName { get; set; }

    public CircularContainer StatusIcon { get; set; }

    public SpriteText StatusName { get; set; }

    public Sprite Avatar { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Subscribed in the loader because OnlineClient is injected and is not set until
        // dependencies resolve.
        OnlineClient.FullConnected += user =>
        {
            Schedule(() => OnlineClientOnFullConnected(user));
        };
        OnlineClient.SelfPresenceChanged += _ =>
        {
            // The presence event's argument is ignored; the card is rebuilt from OnlineClient.Self
            // instead.
            Schedule(() => OnlineClientOnFullConnected(OnlineClient.Self));
        };

        if (OnlineClient.ClientLiveConnected)
            OnlineClientOnFullConnected(OnlineClient.Self);
    }

    /// <summary>
    /// Replaces any earlier card with a fresh 0.75-scale SmallProfile for the given user, so
    /// repeated events do not stack copies.
    /// </summary>
    private void OnlineClientOnFullConnected(User obj)
    {
        Clear();
        var selfProfile = new SmallProfile(obj, false)
        {
            CornerRadius = 0,
            Scale = new Vector2(0.75f),
        };
        AddInternal(selfProfile);
        // Deferred to a later update so that image loading and the border reset act on a card that
        // has already been added.
        Schedule(() =>
        {
            selfProfile.LoadImages();
            selfProfile.BorderThickness = 0;
        });
    }
}
