using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork;

/// <summary>
/// The network window: a column of view buttons on the left and, beside it, the view chosen with
/// them (chat, profile or leaderboard), with the image modal above everything.
/// </summary>
public partial class ANMainWindow : Container, ITaskbarModuleCustom
{
    [Resolved]
    private OnlineClient OnlineClient { get; set; } = null!;

    public ChatView ChatView { get; private set; } = null!;
    public ProfileView ProfileView { get; private set; } = null!;
    public LeaderboardView LeaderboardView { get; private set; } = null!;
    public ModalView ModalView { get; private set; } = null!;

    public View CurrentView { get; private set; } = View.Chat;

    /// <summary>
    /// The dot on the chat view button and the one on the taskbar button; both show while a
    /// channel holds unread messages.
    /// </summary>
    public CircularContainer UnreadIndicatorChat { get; private set; } = null!;
    public CircularContainer UnreadIndicatorTaskBar { get; private set; } = null!;

    /// <summary>
    /// Whether the window is open.
    /// </summary>
    public bool IsActive => TaskbarButton is { Active: true };

    public bool HasUnreadMessages => ChatView.Channels.Concat(ChatView.OpennedDMs).Any(s => s.HasUnread);

    private readonly Dictionary<View, Drawable> _views = new();
    private readonly List<IconButton> _viewButtons = new();

    public ANMainWindow()
    {
        Width = 1800;
        Height = 950;
        Alpha = 0;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Masking = true;
        CornerRadius = 10;
    }

    public ITaskbarButton TaskbarButton { get; set; } = null!;

    /// <summary>
    /// Created once with its unread dot, then reused.
    /// </summary>
    public ITaskbarButton GetTaskbarButton()
    {
        if (TaskbarButton != null)
            return TaskbarButton;

        var button = new TaskbarButton(FontAwesome.Solid.Globe, this)
        {
            TooltipText = PelmerelNetworkStrings.Chat,
            TooltipDesc = PelmerelNetworkStrings.TooltipDesc
        };
        button.Add(UnreadIndicatorTaskBar = CreateUnreadDot());

        return TaskbarButton = button;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width = 70,
            Colour = GameColors.Foreground1,
            Depth = 0.8f
        });

        AddInternal(ChatView = new ChatView());
        AddInternal(ProfileView = new ProfileView());
        AddInternal(LeaderboardView = new LeaderboardView());
        AddInternal(ModalView = new ModalView());

        _views[View.Chat] = ChatView;
        _views[View.Profile] = ProfileView;
        _views[View.Leaderboard] = LeaderboardView;

        var chatButton = AddViewButton(FontAwesome.Solid.Comments, View.Chat, PelmerelNetworkStrings.Chat, PelmerelNetworkStrings.ChatDesc, () => SwitchView(View.Chat));
        chatButton.Add(UnreadIndicatorChat = CreateUnreadDot());

        // The profile button shows the signed-in user's own profile.
        AddViewButton(FontAwesome.Solid.User, View.Profile, PelmerelNetworkStrings.SeeProfile, null, () =>
        {
            if (OnlineClient.Self != null)
                ProfileView.ViewProfile(OnlineClient.Self);
        });

        AddViewButton(FontAwesome.Solid.Trophy, View.Leaderboard, PelmerelNetworkStrings.Leaderboard, PelmerelNetworkStrings.LeaderboardDesc, () => SwitchView(View.Leaderboard));

        SwitchView(View.Chat);
    }

    private IconButton AddViewButton(IconUsage icon, View view, LocalisableString text, LocalisableString? desc, Action action)
    {
        var button = new IconButton(icon, action)
        {
            View = view,
            TooltipText = text,
            TooltipDesc = desc,
            X = 5,
            Y = 5 + _viewButtons.Count * 65
        };

        _viewButtons.Add(button);
        AddInternal(button);

        return button;
    }

    private static CircularContainer CreateUnreadDot() => new()
    {
        Size = new Vector2(10),
        Anchor = Anchor.TopRight,
        Origin = Anchor.Centre,
        X = -8,
        Y = 8,
        Masking = true,
        Alpha = 0,
        Depth = -2,
        Colour = GameColors.Primary,
        Child = new Box { RelativeSizeAxes = Axes.Both }
    };

    /// <summary>
    /// Shows the view asked for and hides the others; views without a panel here leave the area
    /// empty.
    /// </summary>
    public void SwitchView(View view)
    {
        CurrentView = view;

        foreach (var (key, drawable) in _views)
        {
            if (key == view)
                drawable.FadeIn(200);
            else
                drawable.FadeOut(200);
        }

        foreach (var button in _viewButtons)
            button.SetActive(button.View == view);
    }

    /// <summary>
    /// Lights both unread dots. Safe to call from any thread.
    /// </summary>
    public void FlashUnread()
    {
        Schedule(() =>
        {
            UnreadIndicatorChat.FadeIn(200);
            UnreadIndicatorTaskBar?.FadeIn(200);
        });
    }

    public void ShowModal(Texture texture, string url = null) => ModalView.ShowTexture(texture, url);
}
