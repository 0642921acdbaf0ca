/*
 * Shows a main-menu carousel of announcements fetched from the news endpoint, with an image strip,
 * a scrolling title and subtitle inside a sheared side panel, and opens a selected entry's
 * markdown content in a dimmed modal. Load builds every drawable first and then starts the
 * request. On success it schedules the creation of one Announcement record, one image sprite and
 * one small selector button per JSON entry. SwitchIndex changes CurrentIndex, slides the image
 * strip and swaps the texts, and both the buttons and the timer in Update drive it. A failed
 * request or an empty list expires the whole element.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Markdown;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osuTK;
using EdgeEffect = osu.Framework.Graphics.Effects.EdgeEffectParameters;

namespace NorlaRix.Game.UI.Elements.MainMenu;

public class AnnouncementsScreen : Container
{
    /// <summary>
    /// One news entry; Index is its position both in Announcements and among the SpritesContainer
    /// children, so it doubles as the carousel slot.
    /// </summary>
    public class Announcement
    {
        public int Index { get; init; }
        public string Time { get; set; }
        public string ContentUrl { get; init; }
        public string ImageUrl { get; init; }
        public string Title { get; init; }
        public string Subtitle { get; init; }

        private string? _content;
        /// <summary>
        /// Fetches ContentUrl on first use and caches it through ??=; a null result is stored as
        /// null, so the next call requests again, and ViewCurrent treats that null as a load
        /// failure.
        /// </summary>
        public async Task<string> GetContent() => _content ??= await DeltaWebRequest.QuickRequest(HttpMethod.Get, ContentUrl);
    }

    /// <summary>
    /// Selector button for one announcement; ParentCont has to be set at construction because both
    /// OnClick and Update dereference it.
    /// </summary>
    public class AnnouncementSmallButton : QuadrilaterSprite
    {
        public AnnouncementsScreen ParentCont { get; init; }
        public Announcement Announcement { get; set; }

        public AnnouncementSmallButton(Quad quad, Announcement announce) : base(quad)
        {
            Announcement = announce;
            Alpha = 0.8f;
        }

        protected override bool OnClick(ClickEvent e)
        {
            ParentCont.SwitchIndex(Announcement.Index);

            return true;
        }

        protected override void Update()
        {
            // While this button's entry is current, each frame cuts off the running flash and
            // restarts it, which holds the button at the secondary colour; once another entry
            // becomes current, the last flash runs out to the normal colour.
            if (ParentCont.CurrentIndex == Announcement.Index)
            {
                FinishTransforms();
                this.FlashColour(GameColors.Secondary, 200);
            }

            base.Update();
        }

        protected override bool OnHover(HoverEvent e)
        {
            // Hover raises alpha to 1 and hover loss drops it to 0.6, so the 0.8 set in the
            // constructor applies only until the first hover.
            this.FadeIn(100);
            base.OnHover(e);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            this.FadeTo(0.6f, 100);
            base.OnHoverLost(e);
        }
    }

    /// <summary>
    /// Milliseconds between automatic advances, compared against differences of GameBase.UtcTime in
    /// Update.
    /// </summary>
    private const int AUTOSCROLL_TIMEOUT = 6000;
    
    /// <summary>
    /// Starts at 0, which matches the first entry that the load callback writes into Title and
    /// Subtitle.
    /// </summary>
    public int CurrentIndex {get;set;}
    public Container AnnouncementContainer {get;set;}
    public BlockingBox BlockingBox{get;private set;}
    public Container<AnnouncementSmallButton> SmallButtons{get;set;}
    public WikiMarkdownContainer MarkdownContainer{get;set;}
    public Container<Container<Sprite>> SpritesContainer{get;set;}
    public List<Announcement> Announcements{get;set;} = new();
    public SpriteText Title{get;set;}
    public TextFlowContainer Subtitle{get;set;}
    public FlexContainer TiltedContent {get;private set;}

    /// <summary>
    /// Null until OnLoadComplete assigns it; the panel's per-frame hover check does nothing while
    /// it is null.
    /// </summary>
    private InputManager? InputManager{get;set;}
    
    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        RelativeSizeAxes = Axes.Both;
        this.Alpha = 0;
        
        // The panel is sheared by -0.45 and starts at 0.30 of the parent width; the show button's
        // animation returns to that same 0.3.
        TiltedContent = new FlexContainer
        {
            Height = 200f,
            RelativeSizeAxes = Axes.X,
            Width = 0.30f,
            Origin = Anchor.TopRight,
            Anchor = Anchor.BottomRight,
            Y = -300f,
            Shear = new Vector2(-0.45f, 0),
            Masking = true,
            Depth = 1,
            EdgeEffect = new EdgeEffect
            {
                Type = EdgeEffectType.Shadow,
                Radius = 35,
                Colour = Colour4.Black.Opacity(0.5f)
            }
        };

        // A 5 px strip on the panel's edge, widened to 50 px while the pointer is over the panel;
        // its icon gets the opposite shear so it stands upright.
        FlexContainer hideButton = new FlexContainer
        {
            RelativeSizeAxes = Axes.Y,
            Colour = GameColors.Secondary,
            Depth = -1f,
            Width = 5f,
            Masking = true,
            Children = new Drawable[]
            {
                new Box { RelativeSizeAxes = Axes.Both },

                new SpriteIcon
                {
                    Size = new Vector2(25),
                    Icon = FontAwesome.Solid.ChevronCircleRight,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 12.5f,
                    Colour = Colour4.Black,
                    Shear = new Vector2(0.45f, 0)
                }
            }
        };

        TiltedContent.Add(hideButton);

        hideButton.OnHoverEvent += _ => hideButton.FadeColour(Colour4.White, 100);
        hideButton.OnHoverLostEvent += _ => hideButton.FadeColour(GameColors.Secondary, 100);

        // Floating tab that restores the panel; it starts invisible and appears only after the
        // panel has been folded.
        FlexContainer showButton = new FlexContainer
        {
            Height=200f,
            Width=60f,
            Masking = true,
            CornerRadius = 10f,
            X=10f,
            Origin = Anchor.BottomRight,
            Anchor = Anchor.BottomRight,
            Alpha = 0f,
            Y=-100f,
            Colour = GameColors.Secondary,
            Children = new Drawable[]
            {
                new Box { RelativeSizeAxes = Axes.Both, Depth=1 },

                new SpriteIcon
                {
                    Size = new Vector2(25),
                    Icon = FontAwesome.Solid.ChevronCircleLeft,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 12.5f,
                    Colour = Colour4.Black
                }
            }
        };
        
        AddInternal(showButton);
        
        showButton.OnHoverEvent += _ => showButton.FadeColour(Colour4.White, 100);
        showButton.OnHoverLostEvent += _ => showButton.FadeColour(GameColors.Secondary, 100);

        hideButton.OnClickEvent += _ =>
        {
            // Folding shrinks the panel to zero width over 300 ms, then hides it; the show button
            // is delayed by the same 300 ms so it appears only once the fold ends.
            TiltedContent.ResizeWidthTo(0, 300, Easing.Out).Then().FadeOut();
            SmallButtons.FadeOut(100);

            Scheduler.AddDelayed(() => showButton.FadeIn(100), 300);
        };
        
        showButton.OnClickEvent += _ =>
        {
            showButton.FadeOut(100);
            SmallButtons.FadeIn(100);
            
            // The panel becomes visible first so that the elastic resize back to 0.3 can be seen.
            TiltedContent.FadeIn().Then().ResizeWidthTo(0.3f, 1000, Easing.OutElastic);
        };
        
        TiltedContent.OnHoverEvent += _ => Title.FadeColour(Colour4.White, 100);
        TiltedContent.OnHoverLostEvent += _ => Title.FadeColour(GameColors.Secondary, 100);

        TiltedContent.OnClickEvent += _ => ViewCurrent();
        
        // Captured flag so that the hide strip's resize transforms start only when the pointer
        // enters or leaves, not on every frame.
        bool isHovered = false;

        TiltedContent.OnUpdate += _ =>
        {
            // Tests the pointer against the panel's screen-space quad, which follows the shear.
            if (InputManager != null && TiltedContent.ScreenSpaceDrawQuad.Contains(InputManager!.CurrentState.Mouse.Position))
            {
                if (!isHovered)
                {
                    hideButton.ResizeWidthTo(50f, 100, Easing.Out);
                    isHovered=true;
                }
            }else if(isHovered && InputManager != null)
            {
                if(!TiltedContent.ScreenSpaceDrawQuad.Contains(InputManager.CurrentState.Mouse.Position))
                {
                    hideButton.ResizeWidthTo(5f, 100, Easing.Out);
                    isHovered=false;
                }
            }
        };
        
        TiltedContent.Add(new Box { RelativeSizeAxes = Axes.Both, Colour = GameColors.Background, Depth = 1 });

        // Title strip whose width follows the panel minus 150 px on each frame (see below), so
        // during a fold or unfold it shrinks and grows with the panel.
        AutoScrollContainer titleCont = new AutoScrollContainer(Direction.Horizontal)
        {
            Width = 550f,
            Height = 50f,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            WaitTime = 3000,
            ScrollSpeed = 0.2f,
            Children = [Title = new SpriteText
            {
                Font = new FontUsage("Varela", 50, weight: "Bold"),
                Colour = GameColors.Secondary,
                AlwaysPresent = true
            }],
            Y=-50f
        };
        titleCont.OnUpdate += _ => titleCont.Width = TiltedContent.DrawWidth - 150f;

        // Subtitle strip; both the scroll container and the text flow track the panel width so the
        // text rewraps as the width changes.
        AutoScrollContainer descCont = new AutoScrollContainer(Direction.Vertical)
        {
            Width = 550f,
            Height = 50f,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            WaitTime = 3000,
            ScrollSpeed = 0.2f,
            Children = [Subtitle = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
            {
                AutoSizeAxes = Axes.Y,
                Width = 550f,
                AlwaysPresent = true,
            }]
        };
        descCont.OnUpdate += _ => descCont.Width = TiltedContent.DrawWidth - 150f;

        Subtitle.OnUpdate += _ => Subtitle.Width = TiltedContent.DrawWidth - 150f;

        // Shears by +0.45 to cancel the panel's -0.45, so images and text render upright.
        TiltedContent.Add(new Container
        {
            RelativeSizeAxes=Axes.Both,
            Origin = Anchor.TopRight,
            Anchor = Anchor.TopRight,
            Shear = new Vector2(0.45f, 0),
            Children =
            [
                SpritesContainer = new Container<Container<Sprite>>
                {
                    RelativePositionAxes = Axes.X,
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1
                },
                new Box { RelativeSizeAxes = Axes.X, Height = 100f, Colour = Colour4.Black.Opacity(0.8f), Depth=0, Anchor=Anchor.BottomCentre, Origin=Anchor.BottomCentre },

                titleCont,
                descCont
            ],
        });
        
        AddInternal(TiltedContent);
        
        
        // 1000×900 modal holding the markdown view in a scrollable section; hidden until
        // ViewCurrent fades it in.
        AnnouncementContainer = new Container{
            Width=1000,
            Height=900,
            Anchor=Anchor.Centre,
            Origin=Anchor.Centre,
            Masking=true,
            Alpha=0,
            Depth = -1,
            CornerRadius=20,
            
            Children=[
                new BlockingBox{
                    Colour = GameColors.Background,
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both,
                },
                new ScrollableSection(Direction.Vertical){
                    Height = 870,
                    Width = 1000,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Depth = 0,
                    Child = MarkdownContainer = new WikiMarkdownContainer
                    {
                        AutoSizeAxes = Axes.Y, 
                        RelativeSizeAxes = Axes.X
                    }
                }
            ]
        };

        // Full-screen dimming layer behind the modal. Clicking it closes the modal, and Update
        // pauses auto-scroll while its alpha is above zero.
        BlockingBox = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 0,
            Colour = Colour4.Black.Opacity(0.7f),
            Alpha = 0
        };

        BlockingBox.OnClickEvent += _ => Close();
        
        AddInternal(BlockingBox);
        AddInternal(AnnouncementContainer);
        
        // Its width is widened per button in the load callback so the row stays anchored by its
        // right edge.
        SmallButtons = new Container<AnnouncementSmallButton>
        {
            X = -275,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.TopRight,
            Y = -90,
            Height = 40,
            Depth = 1
        };
        
        AddInternal(SmallButtons);

        DeltaWebRequest req = new(HttpMethod.Get, ApiUris.News);
        req.AsyncPerform().ContinueWith(_ =>
        {
            // Any status other than 200 removes the element and logs a network error instead of
            // showing an empty panel.
            if(req.Response.StatusCode!=HttpStatusCode.OK)
            {
                Expire(false);
                Logger.Log("Could not fetch announcements due to network error", LoggingTarget.Network);
                return;
            }
            string raw = req.GetString();
            // Expects a JSON array of objects with title, subtitle, time, content_url and
            // image_url keys; the DateTime cast relies on Json.NET's default date parsing of the
            // time string, and "f" formats it as a long date with a short time in the current
            // culture.
            var jData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(raw);
            if (jData.Count == 0) {
                Expire(false);
                return;
            }
            // The request continuation is not on the update thread, so all drawable construction
            // is scheduled.
            Schedule(() =>
            {
            
                int idx = 0;
            
                foreach (Dictionary<string, object> a in jData)
                {
                    Announcement ann = new() {
                        Index = idx,
                        Title = (string)a["title"],
                        Subtitle = (string)a["subtitle"],
                        Time = ((DateTime)a["time"]).ToString("f"),
                        ContentUrl = (string)a["content_url"],
                        ImageUrl = (string)a["image_url"]
                    };
                    
                    // Image slot for this entry; X = idx places it idx panel-widths to the right
                    // of the first one.
                    Container<Sprite> cont = new()
                    {
                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Both,
                        Child = new Sprite
                        {
                            Size = Vector2.One,
                            RelativeSizeAxes = Axes.Both,
                            FillMode = FillMode.Fill,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                            Alpha = 0
                        },
                        X = idx
                    };
                    
                    // The texture is fetched off the update thread; only the assignment and the
                    // 100 ms fade-in are scheduled back onto it.
                    TaskUtils.LongRun(async () =>
                    {
                        Texture t = await textures.GetAsync(ann.ImageUrl);
                        
                        Schedule((() =>
                    {
                            cont.Child.Texture = t;
                            cont.Child.FadeIn(100);
                        }));
                    });

                    SpritesContainer.Add(cont);
                    
                    Announcements.Add(ann);
                    
                    // Incremented before the button layout, so the layout below uses a 1-based
                    // count. For the first entry, idx = 1: the button is a downward triangle at X
                    // = 55 and the row is 80 wide. For the second, idx = 2: the button is an
                    // upward triangle at X = 85 and the row is 110 wide.
                    idx++;

                    bool flag = idx % 2 == 0;
                    
                    // The two points at (0.5, 1) collapse this quad to a downward triangle; the
                    // alternate form below is an upward one. With 50 px buttons spaced 30 px
                    // apart, the triangles interlock.
                    Quad quad = new Quad(
                        new Vector2(0f, 0f),
                        new Vector2(1f, 0f),
                        new Vector2(0.5f, 1f),
                        new Vector2(0.5f, 1f)
                    );

                    if (flag)
                    {
                        quad = new Quad(
                            new Vector2(0f, 1f),
                            new Vector2(0.5f, 0f),
                            new Vector2(0f, 1f),
                            new Vector2(1f, 1f)
                        );
                    }
                    AnnouncementSmallButton button = new(quad, ann)
                    {
                        ParentCont = this,
                        Origin = Anchor.Centre,
                        Anchor = Anchor.CentreLeft,
                        Size = new Vector2(50f, 40f),
                        X = 25 + 30 * idx
                    };
                    
                    SmallButtons.Add(button);
                    
                    SmallButtons.Width = 50 + 30 * idx;
                }
                
                // Announcements is non-empty here because an empty list already returned earlier.
                Title.Text = Announcements[0].Title;
                Subtitle.Text = Announcements[0].Subtitle;
                
                // A non-zero timestamp is what enables auto-scroll; until this point Update treats
                // 0 as "not loaded".
                _lastScrolled = GameBase.UtcTime;

                // A single entry gets no selector row; Update also skips auto-scroll in that case.
                if (Announcements.Count <= 1) SmallButtons.Alpha = 0;
            });
        });

        OnLoadComplete += _ => InputManager = GetContainingInputManager();
        
    } 
    
    private void Fold()
    {
        // Collapses the panel with a 1000 ms bounce, then hides it.
        TiltedContent.ResizeWidthTo(0, 1000, Easing.OutBounce).Then().FadeOut();
    }
    
    public void SwitchIndex(int index, bool slow=false)
    {
        int speed = slow ? 1000 : 300;
        // Out-of-range indices and the already current index are ignored, so a click on the active
        // button starts no animation.
        if (Announcements.Count <= index || index < 0 || CurrentIndex==index)
            return;
        CurrentIndex = index;
        
        Title.ClearTransforms();
        // Clearing first cancels any switch still in flight. With the fast speed, the text fades
        // out over 150 ms, changes once it is invisible, and fades back in over 150 ms.
        Title.FadeOut(speed/2).Then().Schedule(() => Title.Text = Announcements[index].Title).Then().FadeIn(speed/2);
        
        Subtitle.ClearTransforms();
        Subtitle.FadeOut(speed/2).Then().Schedule(() => Subtitle.Text = Announcements[index].Subtitle).Then().FadeIn(speed/2);
        
        SpritesContainer.ClearTransforms();
        // For index 2, the strip moves to X = -2 over the chosen duration, bringing the third
        // image into view.
        SpritesContainer.MoveToX(0 - index, speed, Easing.InOutQuad);
    }
    
    public async void ViewCurrent()
    {
        // Guards the empty list, since ViewCurrent can be triggered by a click before the load
        // callback has run.
        if (CurrentIndex >= Announcements.Count)
            return;

        // The overlay and the loading text are scheduled onto the update thread, because this
        // method is async void and its continuation may resume elsewhere.
        Schedule(() =>
        {
            BlockingBox.FadeIn(100);
            AnnouncementContainer.FadeIn(100);
            MarkdownContainer.Text = GlobalStrings.Loading.ToString();
        });

        Announcement a = Announcements[CurrentIndex];
        
        // Cached after the first successful fetch, so reopening the same entry does not request it
        // again.
        string? content = await a.GetContent();

        switch (content)
        {
            case null:
                Schedule(() =>
                {
                    MarkdownContainer.Text = "Couldn't load announcement";
                });
                break;
            default:
                Schedule(() =>
                {
                    MarkdownContainer.Text = content;
                });
                break;
        }
    }
    
    public void Close()
    {
        // Hides the overlay only; the markdown text stays until the next ViewCurrent replaces it
        // with the loading string.
        BlockingBox.FadeOut(100);
        AnnouncementContainer.FadeOut(100);
    }

    /// <summary>
    /// Time of the last automatic or paused-state reset; it stays 0 until announcements are loaded.
    /// </summary>
    private double _lastScrolled;
    
    protected override void Update()
    {
        // While anything pauses auto-scroll, the timer keeps being reset, so a full 6000 ms
        // countdown starts only after the hover ends or the modal closes.
        if(_lastScrolled == 0 || Announcements.Count <= 1 || TiltedContent.IsHovered || BlockingBox.Alpha>0)
        {
            _lastScrolled = GameBase.UtcTime;
            return;
        }

        if (GameBase.UtcTime - _lastScrolled > AUTOSCROLL_TIMEOUT)
        {
            // Wraps around with a slow switch. With 3 entries and CurrentIndex 2, (2 + 1) % 3 = 0
            // returns to the first entry over 1000 ms.
            SwitchIndex((CurrentIndex + 1) % Announcements.Count, true);
            
            _lastScrolled = GameBase.UtcTime;
        }

        base.Update();
    }
}
