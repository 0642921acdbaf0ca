/*
 * Shows a sheared carousel of news announcements that lets the user open the full text of one in
 * an overlay. Load asks the gateway's api/news endpoint for the list. When the reply arrives it
 * schedules one sliding image, one Announcement and one small selector button per entry.
 * SwitchIndex is the single path for changing the shown entry; the buttons, the click handlers and
 * the timed advance in Update all go through it, and they share CurrentIndex, Announcements and
 * LastScrolled. Clicking the carousel calls ViewCurrent, which shows the overlay and fills it with
 * markdown fetched on demand; clicking the dark backdrop calls Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Threading;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Elements.Wiki;
using NorlaRix.Game.Online;
using osu.Framework.Bindables;
using Newtonsoft.Json;
using osu.Framework.Graphics.Textures;
using NorlaRix.Game.Utils;
using System.Threading.Tasks;
using osu.Framework.Input.Events;
using System.Net;
using System.Net.Cache;
using osu.Framework.Logging;
using osu.Framework.Localisation;
using osu.Framework.Graphics.Containers.Markdown;
using osu.Framework.Extensions.Color4Extensions;
using System.Web;
using osu.Framework.Input.Bindings;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Shapes;

namespace NorlaRix.Game.UI.Elements
{
    public partial class AnnouncementsScreen : Container
    {


        /// <summary>
        /// One news entry built from the gateway reply. Index is its position in Announcements and
        /// in the sprite strip, and the small buttons use it to select it.
        /// </summary>
        public class Announcement
        {
            /// <summary>
            /// Caches the fetched markdown so that each announcement is downloaded at most once
            /// after a successful fetch.
            /// </summary>
            private string? _content = null;
            public int Index { get; set; }
            public string Time { get; set; }
            public string ContentUrl { get; set; }
            public string ImageUrl { get; set; }
            public async Task<string?> GetContent()
            {
                // Because ??= only assigns a non-null result, a failed request leaves the cache
                // empty and the next view tries again.
                return _content ??= await ddWebRequest.QuickRequest(HttpMethod.Get, ContentUrl);
            }
            public string Title { get; set; }
            public string Subtitle { get; set; }
        }

        /// <summary>
        /// Time that must pass since LastScrolled before Update advances to the next announcement;
        /// it is compared against the difference of GameBase.UtcTime readings.
        /// </summary>
        private const int autoscroll_timeout = 6000;
        public int CurrentIndex { get; set; }
        public List<Announcement> Announcements { get; set; } = new List<Announcement>();
        public Container AnnouncementContainer { get; set; }
        public BlockingBox BlockingBox { get; private set; }
        public Container<AnnouncementSmallButton> SmallButtons { get; set; }
        public WikiMarkdownContainer MarkdownContainer { get; set; }
        public Container<Container<Sprite>> SpritesContainer { get; set; }
        public SpriteText Title { get; set; }
        public TextFlowContainer Subtitle { get; set; }
        public ddFlexContainer TiltedContent { get; private set; }
        /// <summary>
        /// Start time of the current autoscroll countdown. Update's else branch keeps moving it to
        /// the current time while scrolling is paused, so the full timeout starts again once the
        /// pause ends.
        /// </summary>
        private double LastScrolled = 0;

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            RelativeSizeAxes = Axes.Both;
            Alpha = 0f;
            // The outer panel is sheared to give the parallelogram mask. The inner container added
            // below uses the opposite shear, 0.45, so that the images and text inside appear
            // upright.
            TiltedContent = new ddFlexContainer
            {
                Height = 300,
                Width = 700,
                Origin = Anchor.TopRight,
                Anchor = Anchor.TopRight,
                Y = 200,
                Shear = new Vector2(-0.45f, 0),
                Masking = true,
                Depth = 1
            };
            // Thin accent strip on the panel's edge. It turns white together with the title while
            // the panel is hovered.
            Box tbg = new Box()
            {
                RelativeSizeAxes = Axes.Y,
                Colour = GameColors.Secondary,
                Depth = -1,
                Width = 5
            };
            TiltedContent.Add(tbg);
            TiltedContent.OnHoverEvent += s =>
            {
                Title.FadeColour(Colour4.White, 100, Easing.None);
                tbg.FadeColour(Colour4.White, 100, Easing.None);
            };
            TiltedContent.OnHoverLostEvent += s =>
            {
                Title.FadeColour(GameColors.Secondary, 100, Easing.None);
                tbg.FadeColour(GameColors.Secondary, 100, Easing.None);
            };
            // Clicking anywhere on the carousel opens the overlay for whichever announcement is
            // currently shown.
            TiltedContent.OnClickEvent += s => ViewCurrent();
            TiltedContent.Add(new Box { RelativeSizeAxes = Axes.Both, Colour = GameColors.Background, Depth = 1 });
            TiltedContent.Add(new Container
            {
                Height = 300,
                Width = 700,
                Origin = Anchor.TopRight,
                Anchor = Anchor.TopRight,
                Shear= new Vector2(0.45f, 0),
                Children = new Drawable[]
                {
                    SpritesContainer = new Container<Container<Sprite>>
                    {
                         RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1
                    },
                    new Box
                    {
                         RelativeSizeAxes = Axes.X,
                        Height = 100,
                        Colour = Colour4.Black.Opacity(0.8f),
                        Depth = 0,
                        Anchor = Anchor.BottomCentre,
                        Origin = Anchor.BottomCentre
                    },
                    new AutoScrollContainer(Direction.Horizontal)
                    {
                        Width = 550,
                        Height = 50,
                        Anchor = Anchor.BottomRight,
                        Origin = Anchor.BottomRight,
                        WaitTime = 3000,
                        ScrollSpeed = 0.2f,
                        Y = -50,
                        Children = new[]
                        {

                            Title = new SpriteText()
                            {
                                Font = new FontUsage("Varela", 50, "Bold"),
                                Colour = GameColors.Secondary,
                                AlwaysPresent = true
                            }
                        }
                    },
                    new AutoScrollContainer(Direction.Vertical)
                    {
                        Width = 550,
                        Height = 50,
                        Anchor = Anchor.BottomRight,
                        Origin = Anchor.BottomRight,
                        WaitTime = 3000,
                        ScrollSpeed = 0.2f,
                        Children = new[]
                        {
                            Subtitle = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
                            {
                                AutoSizeAxes = Axes.Y,
                                Width = 550,
                                AlwaysPresent = true
                            },
                        }
                    },
                }
            });
            AddInternal(TiltedContent);
            // Reading overlay. Its Depth of -1 draws it above the backdrop, which has Depth 0, and
            // it stays invisible until ViewCurrent fades it in.
            AnnouncementContainer = new Container
            {
                Width = 1000,
                Height = 900,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Masking = true,
                Alpha = 0,
                Depth = -1,
                CornerRadius = 20,
                Children = new Drawable[] {
                    new BlockingBox()
                    {
                        Colour = GameColors.Background,
                        Depth = 1,
                        RelativeSizeAxes = Axes.Both,
                    },
                    new ScrollableSection(Direction.Vertical)
                    {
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
                }
            };
            // Full-screen dark backdrop behind the overlay. Its alpha also tells Update whether
            // the overlay is open.
            BlockingBox = new BlockingBox
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 0,
                Colour = Colour4.Black.Opacity(0.7f),
                Alpha = 0
            };
            BlockingBox.OnClickEvent += s => this.Close();
            AddInternal(BlockingBox);
            AddInternal(AnnouncementContainer);

            SmallButtons = new Container<AnnouncementSmallButton>
            {
                X = -275,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Y = 510,
                Height = 40,
                Depth = 1
            };
            AddInternal(SmallButtons);

            // The list is requested with an apiversion=2 query entry. The reply is handled in a
            // continuation, which may run off the update thread.
            var req = new ddWebRequest(HttpMethod.Get, Path.Combine(General.Gateway, "api", "news"), new Dictionary<string, string>() { { "apiversion", "2" } });
            req.AsyncPerform().ContinueWith(s =>
            {
                // A failed fetch removes the whole screen instead of leaving an empty carousel.
                if (req.Response.StatusCode != HttpStatusCode.OK)
                {
                    Expire();
                    Logger.Log("Could not fetch announcements due to network error", LoggingTarget.Network);
                    return;
                }
                string data = req.GetString();
                // Each entry is read as a string-keyed dictionary, and the title, subtitle, time,
                // content_url and image_url values are cast to string below.
                var jData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(data);

                // An empty list also expires the screen. This also keeps the later
                // Announcements[0] access from running with no items.
                if (jData.Count == 0)
                {
                    Expire();
                    return;
                }
                // All drawable changes are scheduled onto the update thread, because the
                // continuation is not guaranteed to run there.
                Schedule(() =>
                {
                    int bg = 0;
                    foreach (var d in jData)
                    {
                        // Index takes bg before the increment further down, so it equals the
                        // entry's position in Announcements.
                        Announcement ann = new Announcement()
                        {
                            Index = bg,
                            Title = ((string)d["title"]),
                            Subtitle = ((string)d["subtitle"]),
                            Time = ((string)d["time"]),
                            ContentUrl = ((string)d["content_url"]),
                            ImageUrl = ((string)d["image_url"])
                        };
                        // The image holder sits at relative X = bg, one panel width per entry.
                        // SwitchIndex moves the strip to -index, so for index 2 the strip is at
                        // -2, the holder at 2, and the visible offset is 0.
                        var cont = new Container<Sprite>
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
                            X = bg
                        };
                        // Each texture loads in the background and is applied on the update
                        // thread. The sprite starts at Alpha 0, so it fades in only once its image
                        // exists.
                        TaskUtils.LongRun(async () =>
                        {
                            var t = await textures.GetAsync(ann.ImageUrl, CancellationToken.None);
                            Schedule(() =>
                            {
                                cont.Child.Texture = t;
                                cont.Child.FadeIn(100);
                            });
                        });
                        SpritesContainer.Add(cont);

                        Announcements.Add(ann);
                        // bg is now one-based for the button geometry. Odd counts use the first
                        // quad and even counts the second, so neighbouring buttons alternate
                        // shape.
                        bg++;

                        Quad q;
                        bool side = bg % 2 == 0;
                        q = new Quad(
                            new Vector2(0, 0),
                            new Vector2(1, 0),
                            new Vector2(0.5f, 1),
                            new Vector2(.5f, 1));
                        if (side)
                            q = new Quad(
                                new Vector2(0, 1),
                                new Vector2(.5f, 0),
                                new Vector2(0, 1),
                                new Vector2(1, 1));
                        // Buttons are 50 wide and centred at 25 + 30 * bg. With three entries they
                        // sit at 55, 85 and 115, and the last spans 90 to 140.
                        var sb = new AnnouncementSmallButton(q, ann)
                        {
                            ParentCont = this,
                            Origin = Anchor.Centre,
                            Anchor = Anchor.CentreLeft,
                            Size = new Vector2(50, 40),
                            X = 25 + 30 * bg
                        };
                        SmallButtons.Add(sb);
                        // The width grows to the right edge of the newest button: 50 + 30 * 3 =
                        // 140 in the three-entry example.
                        SmallButtons.Width = 50 + 30 * bg;
                    }
                    // The first entry's text is set directly because CurrentIndex already starts
                    // at 0, and SwitchIndex(0) would return early.
                    Title.Text = Announcements[0].Title;
                    Subtitle.Text = Announcements[0].Subtitle;
                    // Starts the first autoscroll countdown only now that the entries exist.
                    LastScrolled = GameBase.UtcTime;
                    // With a single entry the selector is hidden, and Update also skips
                    // autoscrolling.
                    if (Announcements.Count <= 1)
                    {
                        SmallButtons.Alpha = 0;
                    }
                });

            });
        }
        /// <summary>
        /// Ignores indexes outside the list and the index already shown. Otherwise it cross-fades
        /// the text and slides the image strip. The slow mode takes 1000 ms, split into 500 ms
        /// fading out and 500 ms fading in; the normal mode takes 300 ms.
        /// </summary>
        public void SwitchIndex(int index, bool slow = false)
        {
            int time = slow ? 1000 : 300;
            if (!(Announcements.Count > index && index >= 0) || CurrentIndex == index)
                return;
            CurrentIndex = index;
            // Clearing pending transforms first means rapid switches don't queue stale text swaps
            // that would overwrite the newer title.
            Title.ClearTransforms();
            Title.FadeOut(time / 2).Then().Schedule(() => Title.Text = Announcements[index].Title).Then().FadeIn(time / 2);
            Subtitle.ClearTransforms();
            Subtitle.FadeOut(time / 2).Then().Schedule(() => Subtitle.Text = Announcements[index].Subtitle).Then().FadeIn(time / 2);
            SpritesContainer.ClearTransforms();
            // Because the strip uses relative X, moving it to -index shifts it by whole panel
            // widths.
            SpritesContainer.MoveToX(0 - index, time, Easing.InOutQuad);
        }

        /// <summary>
        /// Called from the carousel click. The guard covers an empty list, where CurrentIndex 0 is
        /// not below a count of 0.
        /// </summary>
        public async void ViewCurrent()
        {
            if (CurrentIndex >= Announcements.Count)
                return;

            // The overlay shows a loading message at once, before the possibly slow content fetch.
            Schedule(() =>
            {
                this.BlockingBox.FadeIn(100);
                this.AnnouncementContainer.FadeIn(100);
                this.MarkdownContainer.Text = "Loading...";
            });
            var text = await Announcements[CurrentIndex].GetContent();
            Schedule(() =>
            {
                // A null result from the fetch is replaced by an error message, not shown as
                // blank.
                this.MarkdownContainer.Text = text ?? "Couldn't load announcement";
            });
        }
        /// <summary>
        /// Only fades the overlay and backdrop. Once the backdrop's alpha reaches 0, Update resumes
        /// autoscrolling.
        /// </summary>
        public void Close()
        {
            this.BlockingBox.FadeOut(100);
            this.AnnouncementContainer.FadeOut(100);
        }

        /// <summary>
        /// Autoscroll runs only when the countdown is active, there are at least two entries, the
        /// panel is not hovered and the backdrop is fully hidden. Otherwise the countdown is
        /// restarted.
        /// </summary>
        protected override void Update()
        {
            if (this.LastScrolled != 0 && this.Announcements.Count > 1 && !this.TiltedContent.IsHovered && this.BlockingBox.Alpha <= 0)
            {
                if ((GameBase.UtcTime - LastScrolled) > autoscroll_timeout)
                {
                    // Advances with wrap-around: with three entries, index 2 goes to (2 + 1) % 3 =
                    // 0, using the slow 1000 ms transition.
                    SwitchIndex((CurrentIndex + 1) % Announcements.Count, slow: true);
                    LastScrolled = GameBase.UtcTime;
                }
                base.Update();
            }
            else
                LastScrolled = GameBase.UtcTime;
        }

        public partial class AnnouncementSmallButton : QuadrilaterSprite
        {
            /// <summary>
            /// Must be set when the button is created; the click and highlight logic read the
            /// carousel's state through it.
            /// </summary>
            public AnnouncementsScreen ParentCont { get; init; }
            public Announcement Announcement { get; set; }
            public AnnouncementSmallButton(Quad quad, Announcement announce) : base(quad)
            {
                this.Announcement = announce;
                this.Alpha = 0.6f;
            }
            protected override bool OnClick(ClickEvent e)
            {
                // A manual pick uses the fast 300 ms transition. It does not reset LastScrolled,
                // so the next automatic advance can follow soon after.
                ParentCont.SwitchIndex(this.Announcement.Index);
                return true;
            }
            protected override void Update()
            {
                // Recomputed every frame, so the highlight follows CurrentIndex whether it changed
                // by click or by autoscroll.
                Colour = ParentCont.CurrentIndex == this.Announcement.Index ? GameColors.Secondary : Colour4.White;
                base.Update();
            }
            protected override bool OnHover(HoverEvent e)
            {
                // Hovering raises the button to full opacity; losing hover returns it to the 0.6
                // resting alpha set in the constructor.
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

    }
}
