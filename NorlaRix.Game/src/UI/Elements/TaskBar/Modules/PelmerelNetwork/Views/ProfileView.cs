/*
 * Shows an online user's profile inside the network module: a header with banner, avatar, name and
 * a row of badges (follow button, presence, roles), then best-score and recent-score lists. A
 * profile can be opened by ID through ViewProfileAsync, by an internal "/user/…" path through
 * OpenURL, or with a ready User through ViewProfile, which the other two end in and which must run
 * on the update thread because it touches drawables. Network results arrive off that thread and
 * are handed back through the global scheduler or this drawable's own Schedule. The view shares
 * one token source, LoadedUser, PreviousView and Relationship across these calls, so a newer
 * profile request supersedes an older pending one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Game.Models.Online.Api.Users;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Utils;
using Newtonsoft.Json.Linq;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Threading;
using osuTK;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;

public partial class ProfileView : Container
{
    /// <summary>
    /// Dependencies the framework injects before Load runs; every method below relies on them being
    /// set, so none of this view's entry points should be called before it is loaded.
    /// </summary>
    [Resolved] private TextureStore Store { get; set; }
    [Resolved] private GameBase GameBase { get; set; }
    [Resolved] private Scheduler GlobalScheduler { get; set; }
    [Resolved] private ModulesOverlay Modules { get; set; }
    [Resolved] private UserManager UserManager { get; set; }
    [Resolved] private OnlineClient OnlineClient { get; set; }

    /// <summary>
    /// Root vertical scroller holding the header and both score blocks; it is built in Load and
    /// added as the only internal child there.
    /// </summary>
    public ScrollableSection MainSection { get; private set; }
    public ScrollableSection BestScoreSection { get; private set; }
    /// <summary>
    /// Receives one OnlineScoreTab per score; the surrounding BestScoreContainer is resized from
    /// the score count rather than auto-sizing to this flow.
    /// </summary>
    public FillFlowContainer BestScoreAutoContainer { get; private set; }
    public Container BestScoreContainer { get; private set; }
    /// <summary>
    /// Overlay text for the Loading, error and no-scores states; it is hidden with alpha 0 once
    /// scores are present and reset to half alpha on every LoadScores.
    /// </summary>
    public SpriteText BestScoreMessage { get; private set; }
    public ScrollableSection RecentScoreSection { get; private set; }
    public FillFlowContainer RecentScoreAutoContainer { get; private set; }
    public Container RecentScoreContainer { get; private set; }
    public SpriteText RecentScoreMessage { get; private set; }
    /// <summary>
    /// Avatar and Banner start transparent and are made transparent again on each profile change,
    /// so the previous user's images never show over a new profile.
    /// </summary>
    public Sprite Avatar { get; private set; }
    public Sprite Banner { get; private set; }
    public SpriteText Username { get; private set; }
    /// <summary>
    /// Horizontal row of badges placed right after the username; its X is recomputed every frame in
    /// Update.
    /// </summary>
    public FillFlowContainer BadgesArea { get; private set; }

    /// <summary>
    /// Null before any profile is shown and after a lookup returned no user; the header context
    /// button and the no-scores text read it.
    /// </summary>
    public User LoadedUser { get; private set; }
    /// <summary>
    /// The module view that was active before Profile was shown, restored in OnMouseUp; it stays
    /// null until the first switch into Profile.
    /// </summary>
    public View? PreviousView { get; private set; }

    /// <summary>
    /// Creates the first token source so the first profile request always has one to cancel, then
    /// fixes the panel's size and placement and masks it so children are clipped to its bounds.
    /// </summary>
    public ProfileView()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        
        Width = 1730;
        Height = 950;

        Alpha = 0;
        Anchor = Origin = Anchor.CentreRight;

        Masking = true;
    }

    /// <summary>
    /// Replaced on every profile change; only ViewProfileAsync checks a token from it, through its
    /// captured local copy, so cancelling it stops only that pending result from being applied.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Builds the whole drawable tree once, capturing the fields through assignment expressions
    /// inside the object initialisers so later methods can update them in place.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        // Declared outside the initialiser so hover and click handlers can be attached after the
        // tree is built.
        FlexContainer buttons;

        // Set to 0 here, while the two score sections switch theirs to 40 only when their lists
        // grow tall.
        MainSection = new ScrollableSection(Direction.Vertical)
        {
            ClampExtension = 0,
            RelativeSizeAxes = Axes.Both,
            Children = new Drawable[]
            {
                // Header
                new Container
                {
                    // The header is 300 high: a 200-high banner strip at the top, a 15-high stripe
                    // at Y 187 overlapping its lower edge, and a 250-high avatar frame centred
                    // vertically at X 25, so the avatar spans Y 25 to 275 and crosses the stripe.
                    RelativeSizeAxes = Axes.X,
                    Height = 300,
                    Children = new Drawable[]
                    {
                        // Background
                        new Box
                        {
                            // In osu-framework a lower Depth draws in front, so this depth-1 box
                            // is the header background and the -1 shade and avatar frame draw over
                            // the banner.
                            RelativeSizeAxes = Axes.Both,
                            Colour = GameColors.Foreground2,
                            Depth = 1
                        },
                        new Container
                        {
                            RelativeSizeAxes = Axes.X,
                            Height = 200,
                            Depth = 0,
                            Masking = true,
                            Children = new Drawable[]
                            {
                                Banner = new Sprite
                                {
                                    Alpha = 0,
                                    RelativeSizeAxes = Axes.Both,
                                    FillMode = FillMode.Fill,
                                    Depth = 1,
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre
                                },
                                new Box
                                {
                                    Depth = -1,
                                    RelativeSizeAxes = Axes.X,
                                    Height = 350,
                                    Colour = Colour4.Black,
                                    Alpha = 0.7f
                                }
                            }
                        },
                        new Box
                        {
                            RelativeSizeAxes = Axes.X,
                            Height = 15,
                            Depth = -0.5f,
                            Colour = GameColors.Secondary,
                            Y = 187,
                        },
                        new Container
                        {
                            Masking = true,
                            CornerRadius = 50,
                            Width = 250,
                            Height = 250,
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.CentreLeft,
                            X = 25,
                            Depth = -1,
                            Children = new Drawable[]
                            {
                                new Box
                                {
                                    // The 250 outer box shows as a 10-pixel frame around the 230
                                    // inner container; radii 50 and 45 keep the two rounded
                                    // corners concentric.
                                    RelativeSizeAxes = Axes.Both,
                                    Colour = GameColors.Secondary,
                                    Depth = 1
                                },
                                new Container
                                {
                                    Width = 230,
                                    Height = 230,
                                    Masking = true,
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                    CornerRadius = 45,
                                    Children = new Drawable[]
                                    {
                                        new Box
                                        {
                                            // Placeholder shown while the avatar sprite is
                                            // transparent, before its texture is applied.
                                            RelativeSizeAxes = Axes.Both,
                                            Colour = GameColors.Foreground2,
                                            Depth = 1
                                        },
                                        Avatar = new Sprite
                                        {
                                            Alpha = 0,
                                            RelativeSizeAxes = Axes.Both,
                                            FillMode = FillMode.Fill,
                                            Depth = 0
                                        }
                                    }
                                }
                            }
                        },
                        Username = new SpriteText
                        {
                            Font = new FontUsage(size: 60, family: "Varela"),
                            Text = "",
                            Anchor = Anchor.BottomLeft,
                            Origin = Anchor.CentreLeft,
                            X = 300,
                            Y = -50,
                        },

                        BadgesArea = new FillFlowContainer
                        {
                            Height = 60,
                            AutoSizeAxes = Axes.X,
                            Anchor = Anchor.BottomLeft,
                            Origin = Anchor.CentreLeft,
                            Y = -50,
                            Direction = FillDirection.Horizontal,
                            Spacing = new Vector2(10, 0),
                            Depth = -1
                        },

                        buttons = new FlexContainer
                        {
                            Size = new Vector2(30),
                            Anchor = Anchor.BottomRight,
                            Origin = Anchor.CentreRight,
                            X = -25,
                            Y = -50,
                            Children = new[]
                            {
                                new CircularContainer
                                {
                                    // Three 10-pixel circles at Y -15, 0 and 15 form a vertical
                                    // column of dots at the header's right edge, acting as one
                                    // 30-by-30 button.
                                    Masking = true,
                                    Size = new Vector2(10),
                                    Child = new Box()
                                    {
                                        RelativeSizeAxes = Axes.Both
                                    },
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre
                                },
                                new CircularContainer
                                {
                                    Masking = true,
                                    Size = new Vector2(10),
                                    Child = new Box()
                                    {
                                        RelativeSizeAxes = Axes.Both
                                    },
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                    Y = 15
                                },
                                new CircularContainer
                                {
                                    Masking = true,
                                    Size = new Vector2(10),
                                    Child = new Box()
                                    {
                                        RelativeSizeAxes = Axes.Both
                                    },
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                    Y = -15
                                }
                            }
                        }
                    }
                },
                new FillFlowContainer
                {
                    Y = 325,
                    Width = 1680,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    AutoSizeAxes = Axes.Y,
                    Direction = FillDirection.Vertical,
                    Spacing = new Vector2(0, 25),
                    Margin = new MarginPadding { Bottom = 25 },
                    Children = new[]
                    {
                        new Container
                        {
                            // Each score block is a 70-high title bar plus a score container
                            // placed at Y 70; this outer container auto-sizes vertically, so it
                            // grows from 140 as the score container is resized.
                            AutoSizeAxes = Axes.Y,
                            RelativeSizeAxes = Axes.X,
                            Children = new Drawable[]
                            {
                                new Container
                                {
                                    Height = 70,
                                    RelativeSizeAxes = Axes.X,
                                    Children = new Drawable[]
                                    {
                                        new SpriteText
                                        {
                                            // X 60 leaves room for the 55-wide shape drawn at the
                                            // bar's left edge.
                                            Font = new FontUsage("Varela", 50),
                                            Text = PelmerelNetworkStrings.BestScores,
                                            Anchor = Anchor.CentreLeft,
                                            Origin = Anchor.CentreLeft,
                                            X = 60,
                                            Colour = GameColors.Tertiary,
                                            Depth = -1
                                        },
                                        new QuadrilaterSprite(
                                            new Quad(
                                                new Vector2(0f),
                                                new Vector2(0.5f),
                                                new Vector2(1f),
                                                new Vector2(0, 1))
                                        )
                                        {
                                            // Spans the bar's full height at a fixed 55 width, in
                                            // the same colour as the title and underline.
                                            Width = 55,
                                            RelativeSizeAxes = Axes.Y,
                                            Depth = -1,
                                            Colour = GameColors.Tertiary
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.X,
                                            Height = 5,
                                            Anchor = Anchor.BottomCentre,
                                            Origin = Anchor.BottomCentre,
                                            Depth = -1,
                                            Colour = GameColors.Tertiary
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Depth = 1,
                                            Colour = GameColors.Foreground2
                                        }
                                    }
                                },
                                BestScoreContainer = new Container
                                {
                                    Height = 70,
                                    Y = 70,
                                    RelativeSizeAxes = Axes.X,
                                    Children = new Drawable[]
                                    {
                                        BestScoreMessage = new SpriteText
                                        {
                                            Anchor = Anchor.Centre,
                                            Origin = Anchor.Centre,
                                            Text = GlobalStrings.Loading,
                                            Font = new FontUsage("Varela", 30),
                                            Alpha = 0.5f,
                                            Depth = 0.9f
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Colour = Colour4.Black.Opacity(0.7f),
                                            Depth = 1
                                        },
                                        (BestScoreSection = new ScrollableSection(Direction.Vertical)
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Depth = 0,
                                            Children = new Drawable[]
                                            {
                                                (BestScoreAutoContainer = new FillFlowContainer
                                                {
                                                    AutoSizeAxes = Axes.Y,
                                                    RelativeSizeAxes = Axes.X,
                                                    Direction = FillDirection.Vertical,
                                                    Spacing = new Vector2(0),
                                                    Padding = new MarginPadding { Horizontal = 10, Vertical = 7.5f }
                                                })
                                            }
                                        })
                                    }
                                }
                            }
                        },
                        new Container
                        {
                            AutoSizeAxes = Axes.Y,
                            RelativeSizeAxes = Axes.X,
                            Children = new Drawable[]
                            {
                                new Container
                                {
                                    // The recent-scores block mirrors the best-scores block
                                    // exactly, using the Primary colour instead of Tertiary.
                                    Height = 70,
                                    RelativeSizeAxes = Axes.X,
                                    Children = new Drawable[]
                                    {
                                        new SpriteText
                                        {
                                            Font = new FontUsage("Varela", 50),
                                            Text = PelmerelNetworkStrings.RecentScores,
                                            Anchor = Anchor.CentreLeft,
                                            Origin = Anchor.CentreLeft,
                                            X = 60,
                                            Colour = GameColors.Primary,
                                            Depth = -1
                                        },
                                        new QuadrilaterSprite(
                                            new Quad(
                                                new Vector2(0f),
                                                new Vector2(0.5f),
                                                new Vector2(1f),
                                                new Vector2(0, 1))
                                        )
                                        {   
                                            Width = 55,
                                            RelativeSizeAxes = Axes.Y,
                                            Depth = -1,
                                            Colour = GameColors.Primary
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.X,
                                            Height = 5,
                                            Anchor = Anchor.BottomCentre,
                                            Origin = Anchor.BottomCentre,
                                            Depth = -1,
                                            Colour = GameColors.Primary
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Depth = 1,
                                            Colour = GameColors.Foreground2
                                        }
                                    }
                                },
                                RecentScoreContainer = new Container
                                {
                                    Height = 70,
                                    Y = 70,
                                    RelativeSizeAxes = Axes.X,
                                    Children = new Drawable[]
                                    {
                                        RecentScoreMessage = new SpriteText
                                        {
                                            Anchor = Anchor.Centre,
                                            Origin = Anchor.Centre,
                                            Text = GlobalStrings.Loading,
                                            Font = new FontUsage("Varela", 30),
                                            Alpha = 0.5f,
                                            Depth = 0.9f
                                        },
                                        new Box
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Colour = Colour4.Black.Opacity(0.7f),
                                            Depth = 1
                                        },
                                        (RecentScoreSection = new ScrollableSection(Direction.Vertical)
                                        {
                                            RelativeSizeAxes = Axes.Both,
                                            Depth = 0,
                                            Children = new Drawable[]
                                            {
                                                (RecentScoreAutoContainer = new FillFlowContainer
                                                {
                                                    AutoSizeAxes = Axes.Y,
                                                    RelativeSizeAxes = Axes.X,
                                                    Direction = FillDirection.Vertical,
                                                    Spacing = new Vector2(0),
                                                    Padding = new MarginPadding { Horizontal = 10, Vertical = 7.5f }
                                                })
                                            }
                                        })
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };

        // Hovering dims the dot button to 0.7 alpha over 100 ms, and losing hover restores it.
        buttons.OnHoverEvent += _ => buttons.FadeTo(0.7f, 100);
        buttons.OnHoverLostEvent += _ => buttons.FadeTo(1, 100);
        buttons.OnClickEvent += s =>
        {
            // The menu opens only for another user's profile: nothing happens with no loaded user
            // or when the loaded ID matches the signed-in user's, compared case-insensitively.
            if (LoadedUser == null || string.Equals(LoadedUser.ID, OnlineClient.Self.ID, StringComparison.InvariantCultureIgnoreCase))
                return;
            
            // The list opens with a title naming the loaded user in the Secondary colour.
            var items = new List<IContextableItem>
            {
                new ContextableTitle(PelmerelNetworkStrings.MoreActionFor(LoadedUser.Name)) { Colour = GameColors.Secondary }
            };

            // The menu appears at the click's screen-space mouse position.
            GameBase.ShowContextMenu(items, s.ScreenSpaceMousePosition);
        };

        AddInternal(MainSection);
    }

    /// <summary>
    /// Runs every frame because the username's width is only known after its text lays out and
    /// changes with each profile.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // 320 is the username's X of 300 plus a 20-pixel gap; for a name 400 wide the badges start
        // at X 720.
        BadgesArea.X = 320 + Username.Width;
    }
    
    
    /// <summary>
    /// Fire-and-forget async void: the await has no try/catch here. The token source is cancelled
    /// and replaced so a load still running for an earlier profile is signalled to stop. ViewProfile
    /// then creates a fresh one once the user arrives.
    /// </summary>
    public async void ViewProfileAsync(string id)
    {
        // The local copy lets the later scheduled check test this call's own token, even after the
        // field has moved on to a newer source.
        _cancellationTokenSource?.Cancel();
        var cts = new CancellationTokenSource();
        _cancellationTokenSource = cts;

        // Runs before the lookup finishes: it clears the old profile's visuals, opens the module
        // and switches to Profile, so the panel appears at once while the user loads.
        GlobalScheduler.Add(() =>
        {
            Avatar.Alpha = 0;
            Banner.Alpha = 0;
            Username.Text = "";
            BadgesArea.Clear();
        
            // Recording only when not already on Profile means going from one profile to another
            // keeps the original view to return to.
            if (Modules.PelmerelNetwork.CurrentView != View.Profile)
                PreviousView = Modules.PelmerelNetwork.CurrentView;

            if (!Modules.PelmerelNetwork.TaskbarButton.Active)
                Modules.OpenModule(Modules.PelmerelNetwork);
        
            Modules.PelmerelNetwork.SwitchView(View.Profile);
        });
        
        // The result may be null; ViewProfile then shows the not-found text.
        var user = await OnlineClient.GetUser(id);
        GlobalScheduler.Add(() =>
        {
            // Skipped when a newer ViewProfileAsync or ViewProfile ran in between. Example:
            // opening A and then B quickly cancels A's token, so A's user is ignored even if it
            // arrives after B's.
            if (cts.IsCancellationRequested)
                return;

            ViewProfile(user);
        });
    }

    /// <summary>
    /// Switches to Profile and opens the module if needed, cancels any pending ViewProfileAsync
    /// result, clears the header, then fills name, images, badges and scores for the given user.
    /// </summary>
    public void ViewProfile(User user)
    {
        // PreviousView is recorded here only while switching in, so repeated calls on an open
        // profile keep the first previous view.
        if (Modules.PelmerelNetwork.CurrentView != View.Profile)
        {
            PreviousView = Modules.PelmerelNetwork.CurrentView;
            Modules.PelmerelNetwork.SwitchView(View.Profile);
        }

        if (!Modules.PelmerelNetwork.TaskbarButton.Active)
            Modules.OpenModule(Modules.PelmerelNetwork);
        
        // Cancelling here makes a still-pending ViewProfileAsync drop its result instead of
        // overwriting this user.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();

        LoadedUser = user;
        Avatar.Alpha = 0;
        Banner.Alpha = 0;
        Username.Text = "";
        BadgesArea.Clear();

        // With no user, LoadedUser becomes null and the name slot shows the not-found text; badges
        // stay cleared and the score areas keep their last content.
        if (user == null)
        {
            Username.Text = PelmerelNetworkStrings.UserNotFound;
            return;
        }
        Username.Text = user.Name;

        // Loads the avatar from the user's ID with a default asset as fallback; the task's result
        // is passed to this drawable's Schedule, so it runs on the update thread.
        Avatar.LoadAsyncSprite(Store, ApiUris.UserAvatar(user.ID), AssetsConstants.DefaultAvatar)
              .ContinueWith(s => Schedule(s.Result));
        
        // The banner follows the same pattern, falling back to "background.png".
        Banner.LoadAsyncSprite(Store, ApiUris.UserBanner(user.ID), "background.png")
              .ContinueWith(s => Schedule(s.Result));
        
        // Both calls start background work and return at once; their results land later through
        // schedulers.
        LoadBadges(user);
        LoadScores(user);
    }

    /// <summary>
    /// Puts both lists back into the Loading state, then sends two GET requests built from the
    /// user's ID; each callback runs on this drawable's Scheduler, so it can touch the drawables
    /// directly.
    /// </summary>
    protected void LoadScores(User user)
    {
        RecentScoreAutoContainer.Clear();
        RecentScoreMessage.Alpha = 0.5f;
        RecentScoreMessage.Text = GlobalStrings.Loading;

        BestScoreAutoContainer.Clear();
        BestScoreMessage.Alpha = 0.5f;
        BestScoreMessage.Text = GlobalStrings.Loading;

        var bestReq = new DeltaWebRequest(HttpMethod.Get, ApiUris.UserRecentScores(user.ID));
        var recentReq = new DeltaWebRequest(HttpMethod.Get, ApiUris.UserRecentScores(user.ID));
        bestReq.PerformDelegate(() =>
        {
            // A missing response or any status other than 200 shows the error text and shrinks the
            // container to its 70 minimum.
            if (bestReq.Response == null || bestReq.Response.StatusCode != HttpStatusCode.OK)
            {
                BestScoreMessage.Text = PelmerelNetworkStrings.ErrorLoadingScores;
                BestScoreContainer.Height = 70;
                return;
            }

            // .Result waits synchronously for the parsed array inside the scheduled callback.
            var res = bestReq.GetJson<ScoreResponse[]>().Result;
            // An empty array shows the no-scores text at the minimum height.
            if (res.Length == 0)
            {
                // The name comes from LoadedUser rather than the user argument, so it reflects
                // whichever profile is current when the response lands (none after a failed lookup).
                BestScoreMessage.Text = PelmerelNetworkStrings.NoScores(LoadedUser?.Name);
                BestScoreContainer.Height = 70;
                return;
            }
            
            BestScoreMessage.Alpha = 0;
            // Each tab takes 95 and the flow's padding adds 7.5 top and bottom. Examples: 1 score
            // gives 110, 3 give 300, 5 give 490, and 6 give 585, clamped to 500.
            BestScoreContainer.Height = Math.Clamp(res.Length * 95 + 15, 70, 500);
            // Only lists of 5 or more scores (490 or clamped 500) get an extension of 40; 4 scores
            // (395) keep 0.
            BestScoreSection.ClampExtension = BestScoreContainer.Height > 475 ? 40 : 0;
            foreach (var score in res)
            {
                // Tabs are added in the order the server returned them.
                BestScoreAutoContainer.Add(new OnlineScoreTab(score, OnlineScoreTab.ScoreTabType.User));
            }
        }, Scheduler);
        
        // Same handling as the best-score callback, applied to the recent-score widgets.
        recentReq.PerformDelegate(() =>
        {
            if (recentReq.Response == null || recentReq.Response.StatusCode != HttpStatusCode.OK)
            {
                RecentScoreMessage.Text = PelmerelNetworkStrings.ErrorLoadingScores;
                RecentScoreContainer.Height = 70;
                return;
            }

            var res = recentReq.GetJson<ScoreResponse[]>().Result;
            if (res.Length == 0)
            {
                RecentScoreMessage.Text = PelmerelNetworkStrings.NoScores(LoadedUser?.Name);
                RecentScoreContainer.Height = 70;
                return;
            }
            
            RecentScoreMessage.Alpha = 0;
            RecentScoreContainer.Height = Math.Clamp(res.Length * 95 + 15, 70, 500);
            RecentScoreSection.ClampExtension = RecentScoreContainer.Height > 475 ? 40 : 0;
            foreach (var score in res)
            {
                RecentScoreAutoContainer.Add(new OnlineScoreTab(score, OnlineScoreTab.ScoreTabType.User));
            }
        }, Scheduler);
    }
    
    /// <summary>
    /// Reacts to MouseButton.Button1, which in osuTK is an extra mouse button distinct from Left,
    /// returning to the view recorded before Profile opened.
    /// </summary>
    protected override void OnMouseUp(MouseUpEvent e)
    {
        if (e.Button == MouseButton.Button1)
        {
            if (PreviousView != null)
            {
                // Guards against "returning" to Profile itself; PreviousView is not cleared, so
                // each later release switches to it again.
                if (PreviousView != View.Profile)
                    Modules.PelmerelNetwork.SwitchView(PreviousView.Value);
            }        
        }
        
        // Called on every release, so other handling of the event still takes place.
        base.OnMouseUp(e);
    }
    
    /// <summary>
    /// Builds an OnlineScore from a dictionary holding Json.NET-style values: nested objects as
    /// JObject, integers as boxed long, decimals as boxed double, flags as bool. A missing
    /// top-level key throws KeyNotFoundException.
    /// </summary>
    protected OnlineScore JsonToOnlineScore(Dictionary<string, object> obj)
    {
        JObject userData = (JObject)obj["User"];
        JObject beatmapData = (JObject)obj["Beatmap"];
        JObject mapperData = (JObject)beatmapData["Mapper"];

        // Unboxing needs the exact boxed type, so integers are unboxed as long before narrowing to
        // int, and accuracy as double before float; a boxed value of any other type throws
        // InvalidCastException.
        long id = (long)obj["ID"];
        long score = (long)obj["Score"];
        float acc = (float)(double)obj["Accuracy"];
        int maxcombo = (int)(long)obj["MaxCombo"];
        bool fc = (bool)obj["FullCombo"];
        int mods = (int)(long)obj["Mods"];
        int perfs = (int)(long)obj["Perfs"];
        int goods = (int)(long)obj["Goods"];
        int mehs = (int)(long)obj["Mehs"];
        int misses = (int)(long)obj["Misses"];
        int completed = (int)(long)obj["Completed"];
        // Seconds since the Unix epoch, turned into a DateTimeOffset with zero offset for
        // PlayTime.
        long unix = (long)obj["Unix"];

        return new OnlineScore
        {
            BeatmapID = (int)(long)beatmapData["BeatmapID"],
            BeatmapSetID = (int)(long)beatmapData["BeatmapSetID"],
            BeatmapArtist = (string)beatmapData["Artist"],
            BeatmapTitle = (string)beatmapData["Title"],
            BeatmapDiff = (string)beatmapData["DiffName"],
            UserID = (long)userData["id"],
            Username = (string)userData["username"],
            MapperID = (long)mapperData["id"],
            MapperUsername = (string)mapperData["username"],

            Scorepts = score,
            Accuracy = acc,
            MaxCombo = maxcombo,
            FullCombo = fc,
            Mods = mods,
            TotalPerfect = perfs,
            TotalGood = goods,
            TotalMeh = mehs,
            TotalMiss = misses,
            PlayTime = DateTimeOffset.FromUnixTimeSeconds(unix),
            Completed = completed
        };
    }

    /// <summary>
    /// Clears the row and fades it in, adds a follow button for other users, then a presence pill,
    /// and finally starts a background fetch that appends role badges after them.
    /// </summary>
    protected void LoadBadges(User user)
    {
        BadgesArea.Clear();
        BadgesArea.FadeIn(200);
        
        // ID match is case-insensitive; the signed-in user's own profile gets no follow button.
        var self = string.Equals(user.ID, OnlineClient.Self.ID, StringComparison.InvariantCultureIgnoreCase);
        if (!self)
        {
            SpriteText friendText;
            FlexContainer friendButton;
            SpriteIcon friendIcon;
            Box friendBox;
            // The button starts with a spinner and Error text; ReloadFriendButtonClick later
            // replaces both with the real relationship state.
            BadgesArea.Add((friendButton = new FlexContainer
            {
                Height = 50,
                Masking = true,
                CornerRadius = 25,
                AutoSizeAxes = Axes.X,
                BorderColour = Colour4.White,
                BorderThickness = 5,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Children = new Drawable[]
                {
                    (friendText = new SpriteText
            {
                Margin = new MarginPadding { Left = 45, Right = 15 },
                Text = GlobalStrings.Error,
                Font = new FontUsage("Varela", 30, "Bold"),
                Depth = -1,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
            }),
                    (friendBox = new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1,
                        Colour = Colour4.White,
                        Alpha = 0.1f
                    }),
                    (friendIcon = new SpriteIcon
                    {
                            Icon = FontAwesome.Solid.Spinner,
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.CentreLeft,
                            X = 15,
                            Size = new Vector2(25),
                    })
                }
            }.With(e =>
            {
                // Ignored while the label reads Loading or Unreachable. The flag passed on is true
                // for None and Followed, the states whose tooltip offers following, and false for
                // Following, Friend and Blocked.
                e.OnClickEvent += async _ =>
                {
                    if (self || !IsInterractible(friendText))
                        return;

                    var wasFollowed = Relationship is UserRelationship.None or UserRelationship.Followed;
                 
                    // Shows the same loading look as ReloadFriendButtonClick, so IsInterractible
                    // refuses more clicks until the state is refetched.
                    e.FadeColour(Colour4.White);
                    e.TooltipText = PelmerelNetworkStrings.PleaseWait;

                    friendText.Text = GlobalStrings.Loading;
                    e.TooltipDesc = null;

                    friendIcon.Icon = FontAwesome.Solid.Spinner;
                    
                    await UserManager.FriendUser(user, wasFollowed);

                    // When the flag was true, the chat list reloads the user; otherwise the user's
                    // chat entry is removed and the list is re-laid out.
                    if (wasFollowed)
                        Modules.PelmerelNetwork.ChatView.ReloadUsers(user);
                    else
                    {
                        // Matches the chat entry by user ID, ignoring case.
                        var chatUser = Modules.PelmerelNetwork.ChatView.UserProfiles.FirstOrDefault(s => string.Equals(s.User.ID, user.ID, StringComparison.CurrentCultureIgnoreCase));
                        if (chatUser == null)
                            return;
                        
                        // Expiring removes the drawable, and removing it from UserProfiles keeps
                        // the counter and layout below from counting it.
                        chatUser.Expire();
                        Modules.PelmerelNetwork.ChatView.UserProfiles.Remove(chatUser);
                        
                        var i = 0;
                        // Counts entries whose status is not Offline and subtracts 1; with 4 such
                        // entries the counter shows 3.
                        Modules.PelmerelNetwork.ChatView.OnlineCounter.Text =
                            PelmerelNetworkStrings.OnlineFriendsCount(
                                Modules.PelmerelNetwork.ChatView.UserProfiles.Count(s =>
                                    s.User.Presence.Status != UserStatus.Offline) - 1);
                        
                        // Restacks the remaining entries 55 apart by descending status value:
                        // three entries land at Y 0, 55 and 110.
                        foreach (var item in Modules.PelmerelNetwork.ChatView.UserProfiles.OrderByDescending(s => s.User.Presence.Status))
                        {
                            item.Y = i;
                            i += 55;
                        }
                    }

                    // Refetches the relationship so the label, icon, tooltip and Relationship
                    // reflect the change.
                    ReloadFriendButtonClick(user, e, friendText, friendIcon);
                };

                // Hover highlights only an interactive button; hover-lost always resets, so a
                // button that changed state while hovered still returns to white.
                e.OnHoverEvent += _ =>
                {
                    if (!IsInterractible(friendText))
                        return;

                    friendBox.FadeIn(100);
                    friendText.FadeColour(GameColors.Foreground2, 100);
                    friendIcon.FadeColour(GameColors.Foreground2, 100);
                };

                e.OnHoverLostEvent += _ =>
                {
                    friendBox.FadeTo(0.1f, 100);
                    friendText.FadeColour(Colour4.White, 100);
                    friendIcon.FadeColour(Colour4.White, 100);
                };
            })));

            // Initial fetch that turns the placeholder button into its real state.
            ReloadFriendButtonClick(user, friendButton, friendText, friendIcon);
        }
        
        Colour4 c;
        LocalisableString status;

        // Online, Occupied and Away get their own colours and labels; every other status, Offline
        // included, falls to the offline colour.
        switch (user.Presence.Status)
        {
            case UserStatus.Online:
                c = GameColors.OnlineColor;
                status = PelmerelNetworkStrings.StatusOnline;
                break;
            case UserStatus.Occupied:
                c = GameColors.DndColor;
                status = PelmerelNetworkStrings.StatusOccupied;
                break;
            case UserStatus.Away:
                c = GameColors.AfkColor;
                status = PelmerelNetworkStrings.StatusAway;
                break;
            default:
                c = GameColors.OfflineColor;
                status = PelmerelNetworkStrings.StatusOffline;
                break;
        }

        // A 40-high pill whose width follows its text, so it sits centred in the 60-high row
        // beside the 50-high follow button.
        BadgesArea.Add(new CircularContainer
        {
            Masking = true,
            Height = 40,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            AutoSizeAxes = Axes.X,
            Children = new Drawable[]
            {
                new SpriteText
                {
                    Margin = new MarginPadding { Left = 10, Right = 10 },
                    Text = status,
                    Font = new FontUsage("Varela", 30, "Bold"),
                    Depth = -1,
                    Colour = GameColors.Foreground2,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                },
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = c
                }
            }
        });
        
        // The task is discarded, so LoadBadges returns at once; role badges are appended later
        // through Schedule and land after the presence pill.
        _ = Task.Run(async () =>
        {
            var webReq = new DeltaWebRequest(HttpMethod.Get, ApiUris.UserRoles(user.ID));
            await webReq.AsyncPerform();

            // Role badges appear only for a success status; otherwise the row keeps just the
            // follow button and presence pill.
            if (webReq.Response.IsSuccessStatusCode)
            {
                var roles = await webReq.GetJson<UserRole[]>();
            
                Schedule(() =>
                {
                    // Badges are added in ascending Authority order.
                    foreach (var role in roles.OrderBy(s => s.Authority))
                    {
                        Colour4? c = null;
                        LocalisableString? t = null;
                        // IDs 0, 1, 3 and 4 map to localised labels; any other ID keeps t null
                        // until the fallback below.
                        switch (role.ID)
                        {
                            case 0:
                                c = new Colour4(99, 26, 26, 255);
                                t = PelmerelNetworkStrings.UserRestricted;
                                break;
                            
                            case 1:
                                t = PelmerelNetworkStrings.UserNormal;
                                break;
                            
                            case 3:
                                t = PelmerelNetworkStrings.UserMod;
                                break;
                            
                            case 4:
                                t = PelmerelNetworkStrings.UserAdmin;
                                break;
                        }

                        // Unmapped roles use the server-provided label key as their text.
                        t ??= role.LabelKey;
                        
                        // The badge colour is taken from the role's LabelColour hex string.
                        c = Colour4.FromHex(role.LabelColour);

                        BadgesArea.Add(new CircularContainer
                        {
                            Masking = true,
                            Height = 40,
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.CentreLeft,
                            AutoSizeAxes = Axes.X,
                            Children = new Drawable[]
                            {
                                new SpriteText
                                {
                                    Margin = new MarginPadding { Left = 10, Right = 10 },
                                    Text = t.Value,
                                    Font = new FontUsage("Varela", 30, "Bold"),
                                    Depth = -1,
                                    Colour = GameColors.Foreground2,
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                },
                                new Box
                                {
                                    RelativeSizeAxes = Axes.Both,
                                    Depth = 1,
                                    Colour = c.Value
                                }
                            }
                        });
                    }
                });
            }
        });
    }

    
    
    /// <summary>
    /// One relationship value for the whole view: written by ReloadFriendButtonClick and read by
    /// the follow button's click handler to choose the action.
    /// </summary>
    public UserRelationship Relationship { get; set; }

    /// <summary>
    /// The button counts as interactive unless its label currently reads Loading or Unreachable,
    /// the two texts set while fetching or after a failed fetch.
    /// </summary>
    private bool IsInterractible(SpriteText friendText)
        => friendText.Text != GlobalStrings.Loading && friendText.Text != GlobalStrings.Unreachable;
    
    /// <summary>
    /// Shows the loading state, awaits the relationship, then applies one visual state per
    /// relationship value; values outside the listed cases throw ArgumentOutOfRangeException inside
    /// the scheduled block.
    /// </summary>
    private async void ReloadFriendButtonClick(User user, FlexContainer friendButton, SpriteText friendText, SpriteIcon friendIcon)
    {
        Schedule(() =>
        {
            friendButton.FadeColour(Colour4.White, 100);
            friendButton.TooltipText = PelmerelNetworkStrings.PleaseWait;

            friendText.Text = GlobalStrings.Loading;
            friendButton.TooltipDesc = null;

            friendIcon.Icon = FontAwesome.Solid.Spinner;
        });

        // Stored before the second Schedule; the scheduled block reads the property when it runs
        // rather than a local copy.
        Relationship = await UserManager.GetUserRelationship(user);

        Schedule(() =>
        {
            switch (Relationship)
            {
                // Unreachable text also makes IsInterractible refuse clicks, so a failed fetch
                // leaves the button inert until the next reload.
                case UserRelationship.Unknown:
                    friendButton.FadeColour(Colour4.Red, 100);
                    friendButton.TooltipText = GlobalStrings.Error;
                    friendButton.TooltipDesc = PelmerelNetworkStrings.CouldNotFetchFriendship(user.Name);

                    friendText.Text = GlobalStrings.Unreachable;

                    friendIcon.Icon = FontAwesome.Solid.Times;
                    break;

                case UserRelationship.Blocked:
                    friendButton.FadeColour(Colour4.Red, 100);

                    friendButton.TooltipText = PelmerelNetworkStrings.YouBlocked(user.Name);
                    friendButton.TooltipDesc = PelmerelNetworkStrings.UnBlock(user.Name);

                    friendText.Text = PelmerelNetworkStrings.UserBlocked;
                    friendIcon.Icon = FontAwesome.Solid.Ban;
                    break;

                // None and Followed both offer following in their tooltip, matching the click
                // handler treating them alike.
                case UserRelationship.None:
                    friendButton.FadeColour(GameColors.Secondary, 100);
                    
                    friendButton.TooltipText = PelmerelNetworkStrings.FollowUser(user.Name);
                    friendButton.TooltipDesc = null;
                    
                    
                    friendText.Text = PelmerelNetworkStrings.Follow;
                    friendIcon.Icon = FontAwesome.Solid.Plus;
                    break;

                case UserRelationship.Following:
                    friendButton.FadeColour(GameColors.FollowingColor, 100);
                    
                    friendButton.TooltipText = PelmerelNetworkStrings.FollowingUser(user.Name);
                    friendButton.TooltipDesc = PelmerelNetworkStrings.UnfollowUser(user.Name);
                    
                    friendText.Text = PelmerelNetworkStrings.Following;
                    friendIcon.Icon = FontAwesome.Solid.User;
                    break;

                case UserRelationship.Followed:
                    friendButton.FadeColour(GameColors.FollowedColor, 100);

                    friendButton.TooltipText = PelmerelNetworkStrings.FollowingYou(user.Name);
                    friendButton.TooltipDesc = PelmerelNetworkStrings.FollowUser(user.Name);
                    
                    friendText.Text = PelmerelNetworkStrings.Followed;
                    friendIcon.Icon = FontAwesome.Solid.User;
                    break;

                case UserRelationship.Friend:
                    friendButton.FadeColour(GameColors.FriendsColor, 100);

                    friendButton.TooltipText = PelmerelNetworkStrings.FriendsWith(user.Name);
                    friendButton.TooltipDesc = PelmerelNetworkStrings.UnfollowUser(user.Name);
                    
                    friendText.Text = PelmerelNetworkStrings.Friends;
                    friendIcon.Icon = FontAwesome.Solid.UserFriends;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        });
    }
    
    /// <summary>
    /// Returns true only for paths starting with "/user/" followed by at least one character whose
    /// user lookup succeeds. The lookbehind captures everything after the prefix: "/user/42" gives
    /// "42", "/user/a/b" gives "a/b", and "/user/" or "/users/1" do not match.
    /// </summary>
    internal async Task<bool> OpenURL(string internalURL)
    {
        var userIdCatch = new Regex(@"(?<=^\/user\/)(.+)");

        var match = userIdCatch.Match(internalURL);
        var id = match.Value;
        if (!match.Success)
            return false;

        // The caller waits on the update thread, so the lookup runs and ends off it, and the
        // profile is shown on it later.
        var user = await Task.Run(() => OnlineClient.GetUser(id)).ConfigureAwait(false);
        // No user found leaves the current view untouched and reports false.
        if (user == null)
            return false;

        // Shown through the global scheduler, so true is returned before the profile is actually
        // displayed.
        GlobalScheduler.Add(() => ViewProfile(user));
        return true;
    }
}
