/*
 * A wiki window for the taskbar: it lays out a navigation menu, a home page, a scrolling markdown
 * renderer and a "searching" overlay, and switches between them. SetWindow is the single entry
 * point for showing a page: it shows the overlay, fetches the page's raw markdown off the update
 * thread through GetRaw, and applies it back on the update thread. OpenUrl turns a slash-separated
 * path into a page by walking the navigation menu's WikiEngine tree (nodes first, then a page at
 * the last segment) and then calls SetWindow. One CancellationTokenSource, replaced on every page
 * change, lets a newer request discard the results of older ones that finish late.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Views;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Markdown;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using Strings = NorlaRix.Game.Localisation.Strings;


namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki;

public partial class WikiWindow : Container, ITaskbarModuleCustom
{
    /// <summary>
    /// Replaced on every SetWindow call after the old one is cancelled, so each in-flight load
    /// holds the token of the request that started it.
    /// </summary>
    private CancellationTokenSource _cancelSource;

    #region Elements
    public NavigationMenu NavigationMenu { get; private set; }
    #endregion

    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed window.
    /// </summary>
    public static WikiWindow Instance { get; private set; }

    /// <summary>
    /// Assigned only when a page has actually been shown, not when its load starts.
    /// </summary>
    public WikiPage Current { get; private set; }

    public WikiMarkdownContainer Renderer { get; private set; }
    public ScrollableSection RendererScroll { get; private set; }
    /// <summary>
    /// A dimming overlay with a spinning triangle, shown while a page is loading.
    /// </summary>
    public BlockingBox SearchingBox { get; private set; }

    /// <summary>
    /// The landing page shown for the page whose Url is "home".
    /// </summary>
    public Container WikiHome { get; private set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }

    [Resolved]
    private ModulesOverlay Modules { get; set; }

    /// <summary>
    /// Created in Load, so ShowModal must not be called before this window has loaded.
    /// </summary>
    public ModalView ModalView { get; private set; }

    public WikiWindow()
    {
        Instance = this;
        _cancelSource = new CancellationTokenSource();
    }

    #region Taskbar
    public ITaskbarButton TaskbarButton { get; set; }

    /// <summary>
    /// Creates the button on first call and caches it in TaskbarButton, so later calls return the
    /// same instance.
    /// </summary>
    public ITaskbarButton GetTaskbarButton()
    {
        return TaskbarButton ?? (
            TaskbarButton = new TaskbarButton(FontAwesome.Solid.Book, this)
            {
                TooltipText = Strings.Modules.WikiStrings.Wiki,
                TooltipDesc = Strings.Modules.WikiStrings.WikiDesc
            });
    }
    #endregion

    [BackgroundDependencyLoader]
    private void Load()
    {
        // 1800 wide = 400 for the navigation column on the left plus 1400 for the content panels
        // anchored to the top right.
        Width = 1800;
        Height = 950;

        // Starts invisible and is revealed when the module is opened.
        Alpha = 0;

        Anchor = Origin = Anchor.Centre;

        Masking = true;
        CornerRadius = 10;

        AddInternal(ModalView = new ModalView());

        // Depth 1 keeps this background behind the other children, which use the default depth of
        // 0 or less (a lower depth draws in front).
        AddInternal(new BlockingBox()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1,
        });

        // The navigation column's backdrop, drawn in front of the window background (0.8 < 1) but
        // behind the menu itself.
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width = 400,
            Depth = 0.8f,
            Colour = GameColors.Foreground1
        });

        AddInternal(NavigationMenu = new NavigationMenu()
        {
            RelativeSizeAxes = Axes.Y,
            Width = 400
        });

        // The renderer panel stays hidden until SetWindow has received a page's markdown.
        AddInternal(RendererScroll = new ScrollableSection(Direction.Vertical)
        {
            Width = 1400,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Height = 950,
            Alpha = 0,
            Child = Renderer = new WikiMarkdownContainer()
            {
                Width = 1400,
                AutoSizeAxes = Axes.Y,
                DocumentPadding = new MarginPadding(20)
            }
        });

        // Depth -0.99 puts the overlay in front of the renderer panel; WikiHome at -1 would sit in
        // front of it, but SetWindow hides the home page while a load is running.
        AddInternal(SearchingBox = new BlockingBox()
        {
            Colour = Colour4.Black.Opacity(0.7f),
            Width = 1400,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Height = 950,
            Alpha = 0,
            Depth = -0.99f
        });

        // A 100×100 triangle centred in the overlay, used as the loading spinner.
        var icon = new EquilateralTriangle()
        {
            Size = new osuTK.Vector2(100),
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Colour = GameColors.Secondary,
            Depth = -1
        };

        // The rotation is queued with Schedule, so the endless 0-to-360 turn, 2500 ms per cycle,
        // starts on a later update rather than during load.
        Schedule(() =>
        {
            icon.Loop(s => s.RotateTo(0).RotateTo(360, 2500));
        });

        SearchingBox.Add(
            icon
        );

        // Each link on the home page passes a "/wiki/..." path to OpenUrl; the spaces in those
        // paths are matched, lower-cased, against node and page names.
        AddInternal(
            WikiHome = new Container
            {
                Width = 1400,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Height = 950,
                Depth = -1,
                Alpha = 0,
                Children = new Drawable[]
                {
                    new SpriteText()
                    {
                        Text = Strings.Modules.WikiStrings.Welcome,
                        Font = new FontUsage("Varela", size: 60, weight: "Bold"),
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.TopCentre,
                        Margin = new MarginPadding(20),
                        Y = 50,
                    },
                    new TextFlowContainer(s =>
                    {
                        s.Font = new FontUsage(
                        "Varela",
                        size: 25);
                    })
                    {
                        Text = Strings.Modules.WikiStrings.HomeDesc,
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.TopCentre,
                        TextAnchor = Anchor.TopCentre,
                        Width = 1200,
                        AutoSizeAxes = Axes.Y,
                        Alpha = 0.65f,
                        Margin = new MarginPadding(20),
                        Y = 140
                    },
                    new Container()
                    {
                        Y = 450,
                        Width = 1200,
                        Height = 350,
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.TopCentre,
                        Children = 
                        [
                            new Container()
                            {
                                // The two 500-wide cards share a 1200-wide row: this one has its
                                // right edge at centre −25 and the other its left edge at centre
                                // +25, leaving a 50-unit gap between them.
                                Anchor = Anchor.Centre,
                                Origin = Anchor.CentreRight,
                                Height = 350,
                                Width = 500,
                                X = -25,
                                Children = 
                                [
                                    new Box
                                    {
                                        RelativeSizeAxes = Axes.Both,
                                        Colour = GameColors.Foreground2,
                                        Depth = 1
                                    },

                                    new TextFlowContainer(s =>
                                    {
                                        s.Font = new FontUsage(
                                        "Varela",
                                        size: 35,
                                        weight: "Bold");
                                    })
                                    {
                                        Text = Strings.Modules.WikiStrings.UseGame,
                                        Width = 400,
                                        AutoSizeAxes = Axes.Y,
                                        TextAnchor = Anchor.TopCentre,
                                        Anchor = Anchor.TopCentre,
                                        Origin = Anchor.TopCentre,
                                        Depth = 0,
                                        Y = 20
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.HowToPlay,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 150,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            // OpenUrl drops the first segment ("wiki"), so this
                                            // resolves the node "gameplay" and then the page
                                            // "introduction".
                                            OpenUrl("/wiki/Gameplay/Introduction");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.DownloadMaps,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 190,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Gameplay/Beatmap Manager");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.MakeAMap,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 230,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Mapping/Introduction");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.ChatWithPeople,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 270,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Callavo Network/Introduction");
                                        }
                                    },
                                ]
								
                            },
                            new Container()
                            {
                                Anchor = Anchor.Centre,
                                Origin = Anchor.CentreLeft,
                                Height = 350,
                                Width = 500,
                                X = 25,
                                Children = 
                                [
                                    new Box
                                    {
                                        RelativeSizeAxes = Axes.Both,
                                        Colour = GameColors.Foreground2,
                                        Depth = 1
                                    },

                                    new TextFlowContainer(s =>
                                    {
                                        s.Font = new FontUsage(
                                        "Varela",
                                        size: 35,
                                        weight: "Bold");
                                    })
                                    {
                                        Text = Strings.Modules.WikiStrings.Develop,
                                        Width = 400,
                                        AutoSizeAxes = Axes.Y,
                                        TextAnchor = Anchor.TopCentre,
                                        Anchor = Anchor.TopCentre,
                                        Origin = Anchor.TopCentre,
                                        Depth = 0,
                                        Y = 20
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.UseTheSDK,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 150,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Third Party/SDK/Introduction");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.ApiReferences,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 190,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Third Party/API/Introduction");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.CreateBotUser,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 230,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Third Party/Models/Bot Users");
                                        }
                                    },

                                    new ClickableText(){
                                        Text = Strings.Modules.WikiStrings.ThirdPartyTerms,
                                        Font = new FontUsage("Varela", size: 30),
                                        Anchor = Anchor.TopCentre,
                                        Y = 270,
                                        Origin = Anchor.TopCentre,
                                        OriginColour = GameColors.Tertiary,
                                        HoverColour = GameColors.TertiarySubtle,
                                        OnClickEvents = () =>
                                        {
                                            OpenUrl("/wiki/Third Party/Terms");
                                        }
                                    },
                                ]
								
                            },
                        ]
                    },
                }
            }
        );
    }

    /// <summary>
    /// Shows the home page or a fetched markdown page; the fetch runs on a background task and
    /// every change to drawables goes through Schedule on the update thread.
    /// </summary>
    internal void SetWindow(WikiPage wikiPage)
    {
        // This compares against the page already shown; a page whose load has started but not
        // finished does not count, so requesting it again starts a second load.
        if (wikiPage == Current)
            return;

        // Cancelling here flags every load that is still running. Their scheduled apply step sees
        // the cancelled token and returns without touching the UI.
        _cancelSource.Cancel();
        _cancelSource = new CancellationTokenSource();
        var token = _cancelSource.Token;

        // The visible content is reset before any branch runs, so only the overlay shows until the
        // new content arrives.
        SearchingBox.Alpha = 1;
        Renderer.Text = string.Empty;
        WikiHome.Alpha = 0;
        RendererScroll.Alpha = 0;

        // "home" is a reserved Url that shows the built-in home container instead of fetching
        // anything.
        if (wikiPage.Url == "home")
        {
            Schedule(() =>
            {
                WikiHome.Alpha = 1;
                Current = wikiPage;
                SearchingBox.Alpha = 0;
            });
        }
        else
            Task.Run(new Func<Task>(async () =>
            {
                // GetRaw does not receive the token, so a superseded request still completes its
                // download; only applying its result is skipped.
                string raw = await GetRaw(wikiPage.Url);
                // A null result means the request failed or did not return 200. The task ends here
                // without touching the UI.
                if (raw == null) return;

                // The markdown is applied through Schedule because this code runs on a thread-pool
                // task.
                Schedule(() =>
                {
                    // If the user picks page A and then page B, A's token was cancelled in B's
                    // SetWindow call. A late A result is therefore dropped here instead of
                    // replacing B.
                    if (token.IsCancellationRequested) return;

                    Current = wikiPage;
                    Renderer.Text = raw;
                    // Jumps to the top without animation, so a new page does not open at the
                    // previous page's scroll position.
                    RendererScroll.ScrollToStart(false);
                    RendererScroll.Alpha = 1;
                    SearchingBox.Alpha = 0;
                    WikiHome.Alpha = 0;
                });
            }), token);
    }

    /// <summary>
    /// Static, and it uses no window state. It returns the response body as a string, or null when
    /// there is no response or the status is anything other than 200 OK.
    /// </summary>
    public async static Task<string> GetRaw(string url)
    {
        var request = new DeltaWebRequest(HttpMethod.Get, url);
        // Asks for a fresh copy, so edited wiki pages are not served from a cache.
        request.SetHeader("Cache-Control", "no-cache");

        await request.AsyncPerform();

        if (request.Response == null || request.Response.StatusCode != System.Net.HttpStatusCode.OK)
            return null;

        return await request.GetStringAsync();
    }

    /// <summary>
    /// Returns false only when the path has fewer than two non-empty segments. Otherwise it returns
    /// true as soon as the lookup has been queued, and a missing page is reported later through an
    /// on-screen message instead.
    /// </summary>
    internal bool OpenUrl(string internalURL)
    {
        // Links may arrive URL-encoded, and node names are compared with literal spaces.
        internalURL = internalURL.Replace("%20", " ");

        // Empty entries are removed, so leading, trailing or doubled slashes do not produce
        // segments. Every segment is lower-cased for case-insensitive matching.
        var paths = internalURL.Split("/", StringSplitOptions.RemoveEmptyEntries).Select(s => s.ToLower()).ToList();
        if (paths.Count <= 1) return false;

        // The first segment is a prefix and is discarded whatever its text. For example,
        // "/wiki/Gameplay/Introduction" becomes ["gameplay", "introduction"].
        paths.RemoveAt(0);

        // The index of the last segment, which names a page; every earlier segment names a node.
        // With two segments, pathLevel is 1.
        int pathLevel = paths.Count - 1;
        int level = 0;

        // Opens the module before the page is resolved, so the window is already showing while the
        // lookup waits.
        Modules.OpenModule(this);

        // Runs as a long-running background job because the wait below blocks its thread with
        // Thread.Sleep.
        TaskUtils.LongRun(() =>
        {
            // Polls for at most 2000 iterations of Sleep(1), which is at least about two seconds.
            // The walk below still runs when the engine exists but has not reported Ready in that
            // time.
            for (int i = 0; (this.NavigationMenu.WikiEngine == null || !this.NavigationMenu.WikiEngine.Ready) && i < 2000; i++) 
                Thread.Sleep(1);

            Schedule(() =>
            {
                // An engine that is still null after the wait cannot be walked, so the user gets
                // an error message instead.
                if (this.NavigationMenu.WikiEngine == null)
                {
                    Overlays.ShowMessage(Strings.Modules.WikiStrings.PageError, Colour4.Red);
                    return;
                }
                // base_node advances one level for each matched node segment. level counts those
                // steps and always equals the index of the current segment.
                var base_node = this.NavigationMenu.WikiEngine.BaseNode;
                foreach (string path in paths)
                {
                    // The last segment is looked up among the current node's pages, not among its
                    // child nodes.
                    if (level == pathLevel)
                    {
                        // The null-conditional turns a missing base node into a null page, which
                        // ends in the error message below.
                        var page = base_node?.UnderlyingPages.Find(s => s.Name.ToLower() == path);
                        if (page != null)
                        {
                            SetWindow(page);
                            // The navigation menu is given a copy of the lower-cased segments, so
                            // it can highlight the same path.
                            NavigationMenu.FocusOn([.. paths]);
                            return;
                        }
                        Overlays.ShowMessage(Strings.Modules.WikiStrings.PageError, Colour4.Red);
                        return;
                    }

                    // A middle segment must match a child node by its lower-cased name. Otherwise
                    // the walk stops with an error message.
                    WikiNode node = base_node?.UnderlyingNodes.Find(s => s.Name.ToLower() == path);
                    if (node != null)
                    {
                        base_node = node;
                        level++;
                        continue;
                    }

                    Overlays.ShowMessage(Strings.Modules.WikiStrings.PageError, Colour4.Red);
                    return;
                }
                Overlays.ShowMessage(Strings.Modules.WikiStrings.PageError, Colour4.Red);
            });
        });
        return true;
    }

    /// <summary>
    /// Delegates to the ModalView created in Load; url is passed through unchanged and defaults to
    /// null.
    /// </summary>
    public void ShowModal(Texture texture, string url = null) => ModalView.ShowTexture(texture, url);
}
