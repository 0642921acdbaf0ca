using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Online;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;

public partial class Channel : Container
{
    private Box _bg = null!;
    private SpriteText _text = null!;

    public bool HasHitChannelHistory { get; protected set; }

    [Resolved]
    private ModulesOverlay Modules { get; set; } = null!;

    [Resolved]
    protected AuthManager AuthManager { get; private set; } = null!;

    public FlexContainer? ReloadButton { get; private set; }
    public List<Message> Messages { get; set; } = new();

    public float LastScroll { get; set; } = -1;

    public int ChannelId { get; set; }

    public string Title { get; set; }

    public CircularContainer UnreadMark { get; private set; } = null!;

    /// <summary>
    /// Counts as unread only while the mark is visible; before Load runs the mark is null and this
    /// is false.
    /// </summary>
    public bool HasUnread => UnreadMark is not null and { Alpha: > 0 };

    protected Container IconContainer { get; private set; } = null!;

    public Channel(string title, int id = 0)
    {
        Title = title;
        ChannelId = id;

        Width = 290;
        Height = 40;

        Anchor = Origin = Anchor.TopCentre;
        Masking = true;
        CornerRadius = 10;
    }

    public bool Active { get; set; }

    /// <summary>
    /// Shows this channel in the shared chat view and renders its cached messages, or fetches
    /// history when it has none yet. Safe to call from any thread.
    /// </summary>
    public void PerformActive()
    {
        Schedule(() =>
        {
            // The global unread indicators are hidden only when no channel has unread messages
            // left.
            if (!Modules.PelmerelNetwork.HasUnreadMessages)
            {
                Modules.PelmerelNetwork.UnreadIndicatorChat.FadeOut();
                Modules.PelmerelNetwork.UnreadIndicatorTaskBar.FadeOut();
            }

            Modules.PelmerelNetwork.ChatView.MessageBox.FadeIn(200);
            Modules.PelmerelNetwork.ChatView.IsWritable = true;
            // The shared chat view is emptied before this channel's messages are rebuilt, so the
            // view only ever holds one channel.
            Modules.PelmerelNetwork.ChatView.MainContainer.Clear();

            // With no cached messages and history not yet exhausted, the history is fetched first;
            // FetchNewMessages calls back into this method, so the second pass takes this branch.
            if (Messages.Count > 0 || HasHitChannelHistory)
            {
                List<MessageSprite> lastMessages = new();

                MessageSprite? lastSprite = null;

                List<Func<Task>> messages = new();

                foreach (var message in Messages.OrderBy(s => s.DateTime))
                {
                    // Messages from the same sender less than 600 seconds apart are folded into
                    // the previous sprite instead of getting their own; ordering by DateTime first
                    // makes "previous" mean the one just before in time.
                    if (lastSprite is not null && lastSprite.Message.SenderID == message.SenderID &&
                        Math.Abs(lastSprite.Message.DateTime.ToUnixTimestamp() - message.DateTime.ToUnixTimestamp()) <
                        600)
                    {
                        // MergedMessages guards against appending the same message text twice when
                        // this method runs again over the same list.
                        if (!lastSprite.MergedMessages.Contains(message))
                        {
                            lastSprite.ParseNewText(message.Content);
                            lastSprite.MergedMessages.Add(message);
                        }

                        continue;
                    }

                    var msg = new MessageSprite(message);
                    messages.Add(msg.LoadAvatar);
                    
                    lastMessages.Add(msg);
                    Modules.PelmerelNetwork.ChatView.MainContainer.Add(msg);

                    lastSprite = msg;

                    // Every new sprite's LoadAvatar is queued here and run at most three at a
                    // time, so large histories do not fetch all avatars at once.
                    messages.RunTasksConcurrently(3);
                }

                if (!HasHitChannelHistory)
                {
                    Modules.PelmerelNetwork.ChatView.MainContainer.Add(ReloadButton = new FlexContainer
                    {
                        Width = 200,
                        Masking = true,
                        CornerRadius = 12.5f,
                        Height = 25,
                        Y = -25,
                        Depth = -1,
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.TopCentre,
                        Children = new Drawable[]
                        {
                            new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = GameColors.Secondary
                            },
                            new SpriteText
                            {
                                Text = PelmerelNetworkStrings.LoadMoreMessage,
                                Anchor = Anchor.Centre,
                                Origin = Anchor.Centre,
                                Font = new FontUsage("Varela", 20),
                                Colour = Colour4.Black
                            }
                        },
                        Margin = new MarginPadding
                        {
                            Top = 10
                        }
                    });

                    // Set on the first click so that hover effects and further clicks are ignored
                    // while the fade-out and fetch are under way.
                    bool triggered = false;

                    ReloadButton.OnHoverEvent += _ =>
                    {
                        if (triggered) return;

                        ReloadButton.Children.First(s => s is Box).FadeColour(Colour4.White, 100);
                    };

                    ReloadButton.OnHoverLostEvent += _ =>
                    {
                        if (triggered) return;

                        ReloadButton.Children.First(s => s is Box).FadeColour(GameColors.Secondary, 100);
                    };

                    ReloadButton.OnClickEvent += _ =>
                    {
                        if (triggered) return;

                        // The fetch runs off the update thread; the button does not come back
                        // until PerformActive rebuilds the view.
                        Task.Run(FetchNewMessages);

                        triggered = true;
                        ReloadButton.FadeOut(100);
                    };
                }
                else
                {
                    Modules.PelmerelNetwork.ChatView.MainContainer.Add(new Container
                    {
                        AutoSizeAxes = Axes.Y,
                        Width = 1160f,
                        Origin = Anchor.TopCentre,
                        Anchor = Anchor.TopCentre,
                        Children = new Drawable[]
                        {
                            new Box
                            {
                                Origin = Anchor.BottomCentre,
                                Anchor = Anchor.BottomCentre,
                                Alpha = 0.3f,
                                RelativeSizeAxes = Axes.X,
                                Height = 1
                            },
                            new TextFlowContainer(s =>
                            {
                                s.Font = new FontUsage("Varela", 20);
                            })
                            {
                                Anchor = Anchor.TopCentre,
                                Origin = Anchor.TopCentre,
                                Text = this is UserChannel ? PelmerelNetworkStrings.DMBeginning(Title) : PelmerelNetworkStrings.ChannelBeginning("#" + Title),
                                Alpha = 0.5f,
                                RelativeSizeAxes = Axes.X,
                                AutoSizeAxes = Axes.Y,
                                Margin = new MarginPadding { Vertical = 5 }
                            }
                        }
                    });
                }

                // Keep the scroll at the end
                if (LastScroll == -1)
                {
                    // The 50 ms delay gives newly added sprites a chance to lay out before
                    // scrolling, so the scroll position is measured against their real heights.
                    Scheduler.AddDelayed(() =>
                    {
                        Modules.PelmerelNetwork.ChatView.MainContainer.ScrollToEnd(false);
                    }, 50);
                }
                else
                {
                    Scheduler.AddDelayed(() =>
                    {
                        Modules.PelmerelNetwork.ChatView.MainContainer.ScrollTo((float)LastScroll);
                    }, 50);
                }

                return;
            }

            Task.Run(FetchNewMessages);
        });
    }

    /// <summary>
    /// Fetches one page of history for ChannelId and merges any new messages into Messages. Assumes
    /// every entry has id, user_id, user_name, created_at and content fields.
    /// </summary>
    protected virtual async Task FetchNewMessages()
    {
        var req = new DeltaWebRequest(HttpMethod.Get, ApiUris.ChatHistory(ChannelId));

        await AuthManager.AuthentifyWebRequest(req);

        var json = await req.GetJson<Dictionary<string, object>[]>();

        // A page shorter than 50 entries is taken as the end of the channel, which swaps the
        // load-more button for the start-of-channel marker on the next render. An empty response
        // also counts as the end.
        if (json.Length < 50) HasHitChannelHistory = true;

        Schedule(() =>
        {
        foreach (var message in json)
        {
            long mid = Convert.ToInt64(message["id"]);

            // Messages already held are skipped by ID, so reloading the same page does not
            // duplicate entries.
            if (Messages.All(s => s.ID != mid))
            {
                Messages.Add(
                    new PublicMessage
                    {
                        ID = mid,
                        SenderID = message["user_id"].ToString()!,
                        SenderName = message["user_name"].ToString()!,
                        DateTime = (DateTime)message["created_at"],
                        Content = message["content"].ToString()!,
                        ChannelID = ChannelId
                    }
                );
            }
        }
        });

        // Runs on a task-pool thread; PerformActive schedules its work back onto the drawable's
        // update thread before touching the UI.
        PerformActive();
    }

    public void SetActive(bool state)
    {
        var old = Active;
        Active = state;

        if (state)
        {
            _bg.FadeColour(GameColors.Foreground5.Lighten(1f), 200);
            _text.FadeColour(Colour4.White, 100f);

            UnreadMark.FadeOut(200);
        }
        else
        {
            _text.FadeColour(GameColors.Foreground5.Lighten(1f), 100f);
            _bg.FadeColour(GameColors.Foreground4, 200);
            
            // The scroll position is saved only when leaving a channel that was active, so calling
            // SetActive(false) on an inactive channel cannot overwrite it with another channel's
            // scroll.
            if (old) LastScroll = (float)Modules.PelmerelNetwork.ChatView.MainContainer.Current;
        }
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_bg = new Box
        {
            Colour = GameColors.Foreground4,
            RelativeSizeAxes = Axes.Both,
            Depth = 1f
        });

        AddInternal(_text = new SpriteText
        {
            Text = Title,
            Font = new FontUsage("Varela", 30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Foreground5.Lighten(1f),
            Depth = -1f,
            X = 50
        });

        AddInternal(UnreadMark = new CircularContainer
        {
            Masking = true,
            Size = new Vector2(6),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -15,
            Alpha = 0,
            EdgeEffect = new EdgeEffectParameters
            {
                Type = osu.Framework.Graphics.Effects.EdgeEffectType.Glow,
                Colour = GameColors.Primary.Opacity(0.5f),
                Radius = 10
            },
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both
            },
            Colour = GameColors.Primary
        });

        AddInternal(IconContainer = new Container
        {
            Masking = true,
            CornerRadius = 5f,
            Width = 40,
            Height = 40,
            Children = new Drawable[]
            {
                new SpriteText
                {
                    Text = "#",
                    Font = new FontUsage("Varela", 37),
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Colour = Colour4.White
                }
            }
        });
    }

    protected override bool OnHover(HoverEvent e)
    {
        _text.FadeColour(Colour4.White, 100f);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        // Returns to white for the active channel and to the dim colour for the others, matching
        // SetActive.
        _text.FadeColour(Active ? Colour4.White : GameColors.Foreground5.Lighten(1f) , 100f);
        
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        Modules.PelmerelNetwork.ChatView.SetChannelActive(this);
        
        return true;
    }

    public void Unread()
    {
        Schedule(() =>
        {
            // Unread may be called before Load has created the mark; in that case the call does
            // nothing.
            if (UnreadMark is null) return;

            UnreadMark.FadeIn(300, Easing.Out);
        });
    }
}
