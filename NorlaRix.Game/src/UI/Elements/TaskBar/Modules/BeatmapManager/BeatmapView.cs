/*
 * Shows one online beatmap set in a fixed panel: a header with art, title and artist, a row with a
 * download, update or open button, the uploader and a difficulty dropdown, then stat bars and a
 * leaderboard for the chosen difficulty. Load builds the whole drawable tree once and keeps the
 * parts that change in properties. ViewMapSet resets those parts for a new set and starts the art
 * fetch in the background. It then calls LoadBadges, which rebuilds the badge row and passes the
 * selected difficulty to LoadAdditionnalInformationsForMap for the stats and LoadScores for the
 * leaderboard. OpenUrl and ViewMap reach the same path from a beatmap ID by fetching the beatmap
 * and then its set. Background work is handed back through Schedule or the resolved scheduler
 * before it touches drawables, and the download button polls GetMapState, which caches its
 * integrity result until MapStateChanged is set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Game.Models.Online.Api.Beatmaps;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osu.Framework.Threading;
using osuTK;
using osuTK.Input;
using Strings = NorlaRix.Game.Localisation.Strings;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.BeatmapManager;


public partial class BeatmapView : Container
{
    [Resolved]
    private TextureStore Store { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    public ScrollableSection MainSection { get; private set; } = null!;

    /// <summary>
    /// Scroll area inside LeaderboardContainer that holds the score rows; LoadScores changes its
    /// ClampExtension to match the container height it sets.
    /// </summary>
    public ScrollableSection LeaderBoardSection { get; private set; } = null!;
    public Container LeaderboardContainer { get; private set; } = null!;
    public SpriteText LeaderboardMessage { get; private set; } = null!;
    public Sprite Thumbnail { get; private set; } = null!;
    public Sprite Background { get; private set; } = null!;

    /// <summary>
    /// Title line of the header; ViewMapSet empties it and refills it with title, separator and
    /// artist for each set.
    /// </summary>
    public TextFlowContainer BeatmapHeader { get; private set; } = null!;

    /// <summary>
    /// Row under the header that LoadBadges clears and refills with the download button, uploader
    /// badge and difficulty dropdown.
    /// </summary>
    public FillFlowContainer BadgesArea { get; private set; } = null!;

    /// <summary>
    /// Set currently shown, assigned in ViewMapSet; FileName and GetMapState read it, so both need
    /// a set to have been viewed first, since it starts as null despite its non-null type.
    /// </summary>
    public BeatmapSetResponse LoadedSet { get; private set; } = null!;

    /// <summary>
    /// Name under which a set download is tracked; GetMapState looks for it in
    /// MapManager.Downloading. For example ID 33, title "Song" and artist "Band" give "33 - Song
    /// [Band].ddz".
    /// </summary>
    public string FileName => $"{LoadedSet.ID} - {LoadedSet.Title} [{LoadedSet.Artist}].ddz";

    public View? PreviousView { get; }
    /// <summary>
    /// Cancelled and replaced on every ViewMapSet call, so art requests started for a previous set
    /// get a cancelled token.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();

    public FillFlowContainer LeaderboardAutoContainer { get; private set; } = null!;
    /// <summary>
    /// The four stat bars start at width 0 and are animated to at most 350 px by
    /// LoadAdditionnalInformationsForMap; the matching number texts show the values with two
    /// decimals.
    /// </summary>
    public Box DifficultyBar { get; private set; } = null!;
    public SpriteText DifficultyNumber { get; private set; } = null!;
    public Box SpeedBar { get; private set; } = null!;
    public SpriteText SpeedNumber { get; private set; } = null!;
    public Box SensivityBar { get; private set; } = null!;
    public Box HealthBar { get; private set; } = null!;
    public SpriteText HealthNumber { get; private set; } = null!;
    public SpriteText SongLength { get; private set; } = null!;
    public SpriteText MaxCombo { get; private set; } = null!;
    public SpriteText SensivityNumber { get; private set; } = null!;
    public FlexContainer MaxComboFlexContainer { get; private set; } = null!;

    /// <summary>
    /// Rebuilt on every LoadBadges call; its OnChange reloads the stats and scores for the picked
    /// difficulty.
    /// </summary>
    public DropDown<BeatmapResponse> DiffDropDown { get; private set; } = null!;
    /// <summary>
    /// Last result of the integrity check in GetMapState. It is returned unchanged while
    /// MapStateChanged is false, so the per-frame polling of the download button does not verify
    /// the set again each frame.
    /// </summary>
    private MapState MapState { get; set; }
    /// <summary>
    /// When true, the next GetMapState call for a set that is in the library runs
    /// VerifySetIntegrity again and clears the flag; ViewMapSet sets it, and so does the end of
    /// each download-button action.
    /// </summary>
    private bool MapStateChanged { get; set; }
    /// <summary>
    /// Fixed 1800 by 950 panel centred in its parent and fully transparent until ViewMapSet fades
    /// it in; masking clips the banner art and the scrolled content to the panel.
    /// </summary>
    public BeatmapView()
    {
        Width = 1800f;
        Height = 950f;
        Alpha = 0f;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Masking = true;
    }

    [Resolved]
    private ModulesOverlay Modules { get; set; } = null!;

    [Resolved]
    private TextureStore TextureStore { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;
    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    [Resolved]
    private OnlineClient OnlineClient { get; set; } = null!;


    /// <summary>
    /// Scheduler that ViewMap uses to run ViewMapSet from its async continuation.
    /// </summary>
    [Resolved]
    private Scheduler GlobalScheduler {get; set;} = null!;

    /// <summary>
    /// Builds the layout once: a background box, then one vertical MainSection holding the 350-tall
    /// details header (art, title, badges) followed by the score section (stat strip and
    /// leaderboard). Only the parts kept in properties are changed later; the rest of the tree
    /// stays as built here.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        // Background
        AddInternal(
            new BlockingBox
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background
            }
        );

        // Head & details
        Container details = new()
        {
            RelativeSizeAxes = Axes.X,
            Height = 350,
            Depth = -1
        };
        {
            // Declared before the button so that the hover handlers below can reach the icon that
            // is assigned inside the initializer.
            SpriteIcon icon = null!;

            FlexContainer closeButton = null!;
            closeButton = new FlexContainer
            {
                Size = new Vector2(80f),
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                X = 10,
                Masking = true,
                CornerRadius = 10,
                Y = -10f,
                Depth = -1,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground2
                    },
                    icon = new SpriteIcon
                    {
                        Icon = FontAwesome.Solid.Times,
                        Size = new(50),
                        Anchor = Anchor.BottomLeft,
                        Origin = Anchor.BottomLeft,
                        X = 10,
                        Y = -10
                    }
                }
            };

            // Added to the view itself and not to details, so the close button stays at the top
            // right while MainSection scrolls.
            AddInternal(
                closeButton
            );
            // Closing only hides this view and shows the search results again; the loaded set,
            // badges and leaderboard stay until the next ViewMapSet.
            closeButton.OnClickEvent += _ =>
            {
                this.FadeOut(100);
                Modules.BeatmapManager.SearchResults.FadeIn(100);
            };
            // Hover tints the cross icon, and hover-lost restores it to white.
            closeButton.OnHoverEvent += _ => icon.FadeColour(GameColors.PrimarySubtle, 100);
            closeButton.OnHoverLostEvent += _ => icon.FadeColour(Colour4.White, 100);
            details.Add(
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground2,
                        Depth = 1
                    }
            );
            // Banner 200 tall: Background covers it with FillMode.Fill, and a black box at 70%
            // opacity on top dims it under the header text. The sprite starts transparent and
            // ViewMapSet fades it in once a texture is set.
            Container bg = new()
            {
                Masking = true,
                Children = new Drawable[]
                {
                    Background = new()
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
                        Depth = -1f,
                        RelativeSizeAxes = Axes.X,
                        Height = 350,
                        Colour = Colour4.Black,
                        Alpha = 0.7f
                    }
                },
                RelativeSizeAxes = Axes.X,
                Height = 200,
                Depth = 0
            };

            details.Add(
                    bg
            );

            // Accent strip 15 tall at Y 187 over the lower edge of the banner; its depth of -0.5
            // puts it above the banner (0) and below the thumbnail (-1).
            details.Add(
                    new Box
                    {
                        RelativeSizeAxes = Axes.X,
                        Height = 15,
                        Depth = -.5f,
                        Colour = GameColors.Tertiary,
                        Y = 187
                    }
            );
            // Thumbnail frame: a 250 px rounded square in the tertiary colour with a 230 px square
            // inside it, which leaves a 10 px border around the image.
            Container thumbnail = new()
            {
                Masking = true,
                CornerRadius = 50,
                Width = 250,
                Height = 250,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 25,
                Depth = -1,
                Children = new Drawable[]{
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Tertiary,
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
                                RelativeSizeAxes = Axes.Both,
                                Colour = GameColors.Foreground2,
                                Depth = 1
                            },
                            Thumbnail = new()
                            {
                                Alpha = 0,
                                RelativeSizeAxes = Axes.Both,
                                FillMode = FillMode.Fill,
                                Depth = 0
                            }
                        }
                    }
                }
            };
            details.Add(
                    thumbnail
            );

            // The title runs in a horizontal AutoScrollContainer 1475 wide. X 300 keeps it clear
            // of the thumbnail, which spans 25 to 275.
            AutoScrollContainer scroll = new(Direction.Horizontal)
            {
                X = 300,
                AutoSizeAxes = Axes.Y,
                Y = -110,
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.CentreLeft,
                Width = 1475,
                WaitTime = 2000,
                ScrollSpeed = 0.2f
            };

            // Default font for text fragments that bring no style of their own; ViewMapSet adds
            // the "by" separator this way, while title and artist override it with a 60 bold font.
            TextFlowContainer header = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 45))
            {
                Text = "",
                AutoSizeAxes = Axes.Both,
                Depth = -1
            };

            BeatmapHeader = header;

            scroll.Add(
                header
            );
            details.Add(
                    scroll
            );
        }
        // Badge row at the same X as the title; AutoSizeAxes X lets its width follow the items
        // that LoadBadges adds.
        FillFlowContainer badgeArea = new()
        {
            Height = 60,
            AutoSizeAxes = Axes.X,
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.CentreLeft,
            Y = -50,
            X = 300,
            Direction = FillDirection.Horizontal,
            Spacing = new Vector2(10, 0),
            Depth = -1
        };

        BadgesArea = badgeArea;

        details.Add(
            badgeArea
        );

        // One vertical scroll area for the whole page, so the header and the leaderboard scroll
        // together.
        ScrollableSection mainSection = new(Direction.Vertical)
        {
            ClampExtension = 0,
            RelativeSizeAxes = Axes.Both
        };

        // Y 350 places the score section directly below the 350-tall details container, with 25 px
        // between its children.
        FillFlowContainer scoreSection = new()
        {
            Y = 350,
            Width = 1700,
            X = 25,
            AutoSizeAxes = Axes.Y,
            Direction = FillDirection.Vertical,
            Spacing = new(0, 25),
            Margin = new MarginPadding { Bottom = 25 }
        };

        // Stat strip. Each bar has a 350 px track at X 10, 385, 760 or 1135 (375 apart), made of a
        // thin line, a track at 20% opacity and a fill box that starts at width 0, and its value
        // is right-aligned at the track end (X + 350). X -25 with width 1800 cancels the section's
        // X of 25, so the strip spans the whole panel.
        Container textSection = new Container
        {
            Width = 1800,
            Height = 80,
            X = -25,
            Children = new Drawable[]
            {
                // Bg
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.Black.Opacity(0.5f),
                    Depth = 1
                },
                // Bar difficulty
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 10,
                    Height = 5,
                    Width = 350,
                    Colour = GameColors.Secondary
                },
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 10,
                    Height = 25,
                    Width = 350,
                    Colour = GameColors.Secondary,
                    Alpha = .2f
                },
                DifficultyBar = new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 10,
                    Height = 25,
                    Width = 0,
                    Colour = GameColors.Secondary,
                },
                new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomLeft,
                    X = 10,
                    Text = Strings.System.GlobalStrings.Difficulty,
                    Font = new FontUsage("Varela", 30, "Bold")
                },
                DifficultyNumber = new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomRight,
                    X = 360,
                    Text = "0",
                    Font = new FontUsage("Varela", 25),
                    Colour = GameColors.SecondarySubtle
                },
                // Bar speed
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 385,
                    Height = 5,
                    Width = 350,
                    Colour = GameColors.Primary
                },
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 385,
                    Height = 25,
                    Width = 350,
                    Colour = GameColors.Primary,
                    Alpha = .2f
                },
                SpeedBar = new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 385,
                    Height = 25,
                    Width = 0,
                    Colour = GameColors.Primary
                },
                new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomLeft,
                    X = 385,
                    Text = Strings.System.GlobalStrings.Speed,
                    Font = new FontUsage("Varela", 30, "Bold")
                },
                SpeedNumber = new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomRight,
                    X = 735,
                    Text = "0",
                    Font = new FontUsage("Varela", 25),
                    Colour = GameColors.PrimarySubtle
                },
                // Bar sens
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 760,
                    Height = 5,
                    Width = 350,
                    Colour = GameColors.Primary
                },
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 760,
                    Height = 25,
                    Width = 350,
                    Colour = GameColors.Primary,
                    Alpha = .2f
                },
                SensivityBar = new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 760,
                    Height = 25,
                    Width = 0,
                    Colour = GameColors.Primary
                },
                new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomLeft,
                    X = 760,
                    Text = Strings.System.GlobalStrings.Sensivity,
                    Font = new FontUsage("Varela", 30, "Bold")
                },
                SensivityNumber = new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomRight,
                    X = 1110,
                    Text = "0",
                    Font = new FontUsage("Varela", 25),
                    Colour = GameColors.PrimarySubtle
                },
                // Bar health
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 1135,
                    Height = 5,
                    Width = 350,
                    Colour = GameColors.Primary
                },
                new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 1135,
                    Height = 25,
                    Width = 350,
                    Colour = GameColors.Primary,
                    Alpha = .2f
                },
                HealthBar = new Box
                {
                    Anchor = Anchor.CentreLeft,
                    X = 1135,
                    Height = 25,
                    Width = 0,
                    Colour = GameColors.Primary
                },
                new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomLeft,
                    X = 1135,
                    Text = Strings.System.GlobalStrings.Health,
                    Font = new FontUsage("Varela", 30, "Bold")
                },
                HealthNumber = new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomRight,
                    X = 1485,
                    Text = "0",
                    Font = new FontUsage("Varela", 25),
                    Colour = GameColors.PrimarySubtle
                },
                new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.BottomLeft,
                    X = 1495,
                    Text = Strings.System.GlobalStrings.Length,
                    Font = new FontUsage("Varela", 30, "Bold"),
                    Colour = GameColors.TertiarySubtle
                },
                SongLength = new SpriteText
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.TopCentre,
                    X = 1537,
                    Text = "0:00",
                    Font = new FontUsage("Varela", 30)
                },
                MaxComboFlexContainer = new FlexContainer {
                    X = 1605,
                    AutoSizeAxes = Axes.Both,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Children = new Drawable[]
                    {
                        new SpriteText
                        {
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.BottomLeft,
                            Text = Strings.System.GlobalStrings.MaxCombo,
                            Font = new FontUsage("Varela", 30, "Bold"),
                            Colour = GameColors.TertiarySubtle
                        },
                        MaxCombo = new SpriteText
                        {
                            Anchor = Anchor.Centre,
                            Origin = Anchor.TopCentre,
                            Text = "x0",
                            Font = new FontUsage("Varela", 30)
                        },
                    }

                },
            }
        };
        scoreSection.Add(
                textSection
        );
        // Leaderboard: a 70-tall title bar, then LeaderboardContainer at Y 70, whose height
        // LoadScores sets from the score count. The loading or empty message sits underneath the
        // score scroll area.
        Container leaderBoard = new()
        {
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Children = new Drawable[]
            {
                new Container()
                {
                   Height = 70,
                   RelativeSizeAxes = Axes.X,
                   Children = new Drawable[]
                    {
                        new SpriteText
                        {
                            Font = new FontUsage("Varela",50),
                            Text = Strings.Modules.PelmerelNetworkStrings.Leaderboard,
                            Anchor = Anchor.CentreLeft,
                            Origin = Anchor.CentreLeft,
                            X = 60,
                            Colour = GameColors.Secondary,
                            Depth = -1
                        },
                        new QuadrilaterSprite (new Quad(new Vector2(0), new Vector2(.5f), new Vector2(1), new Vector2(0,1)))
                        {
                           Width = 55,
                           RelativeSizeAxes = Axes.Y,
                           Depth = -1,
                           Colour = GameColors.Secondary
                        },
                        new Box
                        {
                            RelativeSizeAxes = Axes.X,
                            Height = 5,
                            Anchor = Anchor.BottomCentre,
                            Origin = Anchor.BottomCentre,
                            Depth = -1,
                            Colour = GameColors.Secondary
                        },
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            Depth = 1,
                            Colour = GameColors.Foreground2
                        },
                    },
                },
                LeaderboardContainer = new Container
                {
                    Height = 70,
                    Y = 70,
                    RelativeSizeAxes = Axes.X,
                    Children = new Drawable[]
                    {
                        LeaderboardMessage = new (){
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                            Text = Strings.System.GlobalStrings.Loading,
                            Font = new FontUsage("Varela",30),
                            Alpha = .5f,
                            Depth = 0.9f
                        },
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            Depth = 1,
                            Colour = Colour4.Black.Opacity(.7f),
                        },
                        LeaderBoardSection = new ScrollableSection(Direction.Vertical)
                        {
                            RelativeSizeAxes = Axes.Both,
                            Depth = 0 // above leaderboard message
                        }
                    }
                }
            }
        };
        // Score rows stack vertically; AutoSizeAxes Y lets the list grow with its rows while the
        // scroll area clips it to LeaderboardContainer's height. The 7.5 vertical padding is the
        // 15 that LoadScores adds to the height.
        LeaderBoardSection.Add(
            LeaderboardAutoContainer = new FillFlowContainer()
            {
                AutoSizeAxes = Axes.Y,
                RelativeSizeAxes = Axes.X,
                Direction = FillDirection.Vertical,
                Spacing = new Vector2(0f),
                Padding = new MarginPadding
                {
                    Horizontal = 10,
                    Vertical = 7.5f
                },
            }
        );
        scoreSection.Add(
                leaderBoard
        );

        // Details go first and the score section second; the score section's Y of 350 relies on
        // details being 350 tall.
        mainSection.Add(
            details
        );
        mainSection.Add(
            scoreSection
        );

        MainSection = mainSection;
        AddInternal(MainSection);
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Shows a set, hides the search results and resets the art, header and stat bars before
    /// loading. Badges, the dropdown and the stats of the selected difficulty (the easiest when
    /// none is given) are then loaded.
    /// </summary>
    public void ViewMapSet(BeatmapSetResponse set, BeatmapResponse? selected = null)
    {
        this.FadeIn(100);
        // The cached MapState still holds the result for the previous set, so the flag forces the
        // next GetMapState call to check again.
        MapStateChanged = true;
        Modules.BeatmapManager.SearchResults.FadeOut(100);
        Modules.OpenModule(Modules.BeatmapManager);
        // Cancels the previous set's pending art requests before a new source is created for this
        // one.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new();
        LoadedSet = set;
        // Art is hidden until the new textures are assigned, so the previous set's images do not
        // show under the new title.
        Thumbnail.Alpha = 0;
        Background.Alpha = 0;
        // Emptying the text clears the flow first; without it the three fragments below would be
        // appended to the previous header.
        BeatmapHeader.Text = "";
        BadgesArea.Clear();
        BeatmapHeader.AddText(
            set.Title, s => s.Font = new FontUsage("Varela", 60, "Bold"));
        BeatmapHeader.AddText(
            LocalisableString.Interpolate($" {Strings.System.GlobalStrings.By} "), s => s.Colour = GameColors.Secondary);
        BeatmapHeader.AddText(
            set.Artist, s => s.Font = new FontUsage("Varela", 60, "Bold"));
        // Bars are reset to zero so that LoadAdditionnalInformationsForMap animates them up from
        // empty.
        DifficultyBar.Width = 0;
        SpeedBar.Width = 0;
        SensivityBar.Width = 0;
        HealthBar.Width = 0;
        
        // Art is fetched off the update thread, the thumbnail first and then the background. A set
        // without an asset ID asks for asset -1.
        Task.Run(async () =>
        {
            Texture? thumbText = await Store.GetAsync(ApiUris.GetBeatmapAsset(set.ThumbnailAssetID ?? -1), _cancellationTokenSource.Token);
            Texture? bgTex = await Store.GetAsync(ApiUris.GetBeatmapAsset(set.BackgroundAssetID ?? -1), _cancellationTokenSource.Token);

            // Drawable changes are scheduled back onto the update thread; a null texture falls
            // back to the local "default.png" or "background.png".
            Schedule(() =>
            {
                thumbText ??= Store.Get("default.png");
                bgTex ??= Store.Get("background.png");

                Thumbnail.Texture = thumbText;
                Background.Texture = bgTex;
                Thumbnail.FadeIn(200, Easing.Out);
                Background.FadeIn(200, Easing.Out);
            });
        });
        // Called straight after the art task is started, so the badges, dropdown, stats and scores
        // do not wait for the art.
        LoadBadges(set, selected);
    }

    /// <summary>
    /// Clears the rows and shows the loading text, then requests the difficulty's scores. The
    /// callback is passed this drawable's Scheduler, which it uses to run on the update thread. On
    /// failure or an empty list the message stays visible and the container shrinks back to 70.
    /// </summary>
    protected void LoadScores(BeatmapResponse map)
    {
        LeaderboardAutoContainer.Clear();
        LeaderboardMessage.Alpha = .5f;
        LeaderboardMessage.Text = Strings.System.GlobalStrings.Loading;

        DeltaWebRequest bestReq = new(HttpMethod.Get, ApiUris.BeatmapScores(map.ID));

        bestReq.PerformDelegate(() =>
        {
            // A missing response or any status other than 200 counts as a failed fetch.
            if (bestReq.Response is null || bestReq.Response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                LeaderboardMessage.Text = Strings.Screens.SongSelectionStrings.CouldNotFetchScores;
                LeaderboardContainer.Height = 70;
                return;
            }

            ScoreResponse[] scores = bestReq.GetJson<ScoreResponse[]>().Result!;
            if (scores.Length == 0)
            {
                LeaderboardMessage.Text = Strings.Screens.SongSelectionStrings.NoScores;
                LeaderboardContainer.Height = 70;
                return;
            }

            LeaderboardMessage.Alpha = 0;
            // 95 px per score plus 15 px of padding, clamped to 70–500. For example 3 scores give
            // 300, and 6 give 585, which is clamped to 500 so the rest scrolls.
            LeaderboardContainer.Height = Math.Clamp((scores.Length * 95) + 15, 70, 500);

            // Above 475, which means five or more scores (5 × 95 + 15 = 490), the scroll area gets
            // a 40 clamp extension; four scores give 395 and an extension of 0.
            LeaderBoardSection.ClampExtension = LeaderboardContainer.Height > 475 ? 40 : 0;

            // Each score becomes a map-type score row appended to the list that was cleared at the
            // start of this method.
            foreach (ScoreResponse score in scores)
                LeaderboardAutoContainer.Add(new OnlineScoreTab(score, TaskBar.Modules.PelmerelNetwork.Elements.OnlineScoreTab.ScoreTabType.Map));
        }, Scheduler);
    }

    /// <summary>
    /// Releasing the primary button switches the network module back to PreviousView, unless
    /// PreviousView is unset or is the profile view.
    /// </summary>
    protected override void OnMouseUp(MouseUpEvent e)
    {
        if (e.Button == MouseButton.Button1 && PreviousView != null && PreviousView != View.Profile)
            Modules.PelmerelNetwork.SwitchView(PreviousView.Value);

        base.OnMouseUp(e);
    }

    /// <summary>
    /// Rebuilds the badge row for a set: a download button whose look follows GetMapState, the
    /// uploader badge and a difficulty dropdown, and then loads the stats and scores for the first
    /// selected difficulty.
    /// </summary>
    protected void LoadBadges(BeatmapSetResponse set, BeatmapResponse? selected = null)
    {
        BadgesArea.Clear();
        BadgesArea.FadeIn(200);
        SpriteText downloadText = null!;
        Box downloadBox = null!;
        SpriteIcon downloadIcon = null!;
        // Declared first so the event handlers can capture children that are assigned inside the
        // initializers.
        FlexContainer downloadButton = null!;
        downloadButton = new FlexContainer
        {
            Height = 50,
            AutoSizeAxes = Axes.X,
            Children = new Drawable[]
            {
                downloadText = new SpriteText {
                    Margin = new MarginPadding{ Left = 45, Right = 15},
                    Text = Strings.System.GlobalStrings.Error,
                    Font = new FontUsage("Varela", 30, "Bold"),
                    Depth = -1,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft
                },
                downloadBox = new Box {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                    Colour = Colour4.White,
                    Alpha = .1f
                },
                downloadIcon = new SpriteIcon {
                    Icon = FontAwesome.Solid.Spinner,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 15,
                    Size = new(25)
                }
            },
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Masking = true,
            CornerRadius = 10,
            BorderColour = Colour4.White,
            BorderThickness = 4
        };

        // Clicks are ignored unless the label reads download, update or in-library. The button
        // therefore does nothing while it still shows its starting Error text, while a download is
        // running, or when the set is unavailable.
        downloadButton.OnClickEvent += _ =>
        {
            if (!IsInterractible(downloadText))
                return;

            // The state is resolved off the update thread and picks the action: download a set
            // that is not in the library, update an outdated one, or open a downloaded one.
            Task.Run(async () =>
            {
                switch (await GetMapState())
                {
                    case MapState.Available:
                        await MapManager.DownloadMap(FileName, set.ID, true);
                        break;
                    case MapState.OutOfDate:
                        await MapManager.UpdateSet(MapManager.GetSetByID(set.ID)!, null);
                        break;
                    case MapState.Downloaded:
                        // Screen changes run on the update thread. Opening is supported only from
                        // the main menu or from song selection; any other screen gets a message
                        // naming its type.
                        Schedule(() =>
                        {
                            if (GameBase.ScreenManager.CurrentScreen is Screens.MainMenu mainMenu)
                            {
                                // launch a new SongSelection screen (like an initialize to play song selected)
                                AudioManager.StartSong(MapManager.GetSetByID(set.ID), true, true);
                                mainMenu.Push(new Screens.SongSelection());

                                Modules.CloseAll();
                            } else if (GameBase.ScreenManager.CurrentScreen is Screens.SongSelection songSelection)
                            {
                                // reload current song selection so we don't overhead the game launching a new SongSelection
                                songSelection.SetMapset(MapManager.GetSetByID(set.ID));
                                Modules.CloseAll();
                            }else
                                Overlays.ShowMessage(Strings.System.MapManagerStrings.CantSeeMapFrom(GameBase.ScreenManager.CurrentScreen.GetType().Name), GameColors.Secondary);
                        });
                        break;
                }
                // since we already download or change state, set state changed to true to get UpToDate/Update instead of just UpToDate.
                MapStateChanged = true;
            });
        };

        // OnUpdate fires every frame, so a background GetMapState check starts each frame; the
        // cached MapState spares these checks a new verification unless MapStateChanged is set.
        downloadButton.OnUpdate += _ =>
        {
            ReloadDownloadSetButton(downloadButton, downloadText, downloadIcon);
        };

        // The highlight is skipped when the button is not interactive, while hover-lost always
        // restores the idle look.
        downloadButton.OnHoverEvent += _ =>
        {
            if (!IsInterractible(downloadText))
                return;

            downloadBox.FadeIn(100);
            downloadText.FadeColour(GameColors.Foreground2, 100);
            downloadIcon.FadeColour(GameColors.Foreground2, 100);
        };

        // Returns the box to its resting 10% opacity, not to 0, so the button keeps its faint
        // fill.
        downloadButton.OnHoverLostEvent += _ =>
        {
            downloadBox.FadeTo(.1f, 100);
            downloadText.FadeColour(Colour4.White, 100);
            downloadIcon.FadeColour(Colour4.White, 100);
        };

        BadgesArea.Add(
            downloadButton
        );

        // Uploader name shows "..." until the user request returns; X 50 places it after the 45 px
        // avatar at X 2.5.
        SpriteText userName = new SpriteText
        {
            Text = "...",
            Font = new FontUsage("Varela", 30, "Bold"),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 50,
            Margin = new MarginPadding
            {
                Right = 2.5f
            },
        };

        Sprite icon = null!;

        FlexContainer userGrid = new()
        {
            Height = 50,
            AutoSizeAxes = Axes.X,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Container
                {
                    Masking = true,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Size = new Vector2(45),
                    CornerRadius = 10,
                    X = 2.5f,
                    Child = icon = new Sprite
                    {
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        RelativeSizeAxes = Axes.Both,
                        FillMode = FillMode.Fill,
                        Size = new Vector2(1),

                    }
                },
                userName
            ]
        };

        // Loads the uploader's avatar, with the default avatar as the fallback; the action it
        // returns is scheduled onto the update thread.
        icon.LoadAsyncSprite(TextureStore, ApiUris.UserAvatar(set.UserID), AssetsConstants.DefaultAvatar)
            .ContinueWith(s => Schedule(s.Result));

        // If the user lookup returns null the badge keeps "..."; otherwise the name and fade-ins
        // are scheduled onto the update thread.
        OnlineClient.GetUser(set.UserID).ContinueWith(s =>
        {
            if (s.Result is null) return;
            Schedule(() =>
            {
                userName.Text = s.Result.Name;
                icon.FadeIn(200);
                userName.FadeIn(200);
            });
        });

        // Hover highlight, transparent until the pointer enters the badge.
        Box bg = new Box { RelativeSizeAxes = Axes.Both, Colour = Colour4.White.Opacity(.1f), Depth = 1, Alpha = 0 };

        userGrid.Add(bg);

        userGrid.OnHoverEvent += _ => {
            bg.FadeIn(100);
        };
        userGrid.OnHoverLostEvent += _ => {
            bg.FadeOut(100);
        };
        // Clicking opens the uploader's profile in the network module.
        userGrid.OnClickEvent += _ =>
        {
            Modules.PelmerelNetwork.ProfileView.ViewProfileAsync(set.UserID);
        };

        BadgesArea.Add(
            userGrid
        );

        // Labels join the difficulty name and its rating to two decimals, e.g. "Hard (4.25*)".
        // Dictionary.Add throws on a duplicate key, so two difficulties with the same name and the
        // same rounded rating make this loop throw.
        Dictionary<string, BeatmapResponse> dict_maps = [];
        foreach (BeatmapResponse map in set.Beatmaps)
            dict_maps.Add($"{map.DifficultyName} ({map.DifficultyRating:0.00}*)", map);

        // The given difficulty, else the easiest, is selected first; First throws if the set has
        // no beatmaps.
        var map_itm = selected ?? set.Beatmaps.OrderBy(s => s.DifficultyRating).First();

        // The dropdown opens on map_itm, which is either the requested difficulty or the easiest
        // one.
        DiffDropDown = new DropDown<BeatmapResponse>(dict_maps, map_itm)
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.TopLeft,
            Y = 5,
            Width = 400,
        };

        BadgesArea.Add(new Container {
            Child = DiffDropDown,
            AutoSizeAxes = Axes.X
        });

        // Any later pick reloads the stats and the leaderboard for that difficulty.
        DiffDropDown.OnChange += () => 
            LoadAdditionnalInformationsForMap(DiffDropDown.Selected);

        // The first difficulty is loaded directly, because the OnChange handler only covers later
        // picks.
        LoadAdditionnalInformationsForMap(map_itm);
    }

    /// <summary>
    /// The button is interactive only while its label equals one of the texts that
    /// ReloadDownloadSetButton sets for the Available, OutOfDate and Downloaded states.
    /// </summary>
    private bool IsInterractible(SpriteText mapText)
        => mapText.Text == MapManagerStrings.DownloadMap || mapText.Text == MapManagerStrings.UpdateMap || mapText.Text == MapManagerStrings.InYourLibrary;

    /// <summary>
    /// Fills the stat strip for one difficulty and starts its leaderboard fetch; the bar widths
    /// animate over 300 ms from wherever they currently are.
    /// </summary>
    protected void LoadAdditionnalInformationsForMap(BeatmapResponse map)
    {
        LoadScores(map);

        // Each bar maps a value from 0 to 10 onto 0–350 px. For example a rating of 4.25 gives
        // 148.75 px, and a value of 12 is clamped to 350.
        DifficultyBar.ResizeWidthTo(Math.Clamp(((float)map.DifficultyRating / 10) * 350, 0, 350), 300, Easing.Out);
        DifficultyNumber.Text = $"{map.DifficultyRating:0.00}";

        SensivityBar.ResizeWidthTo(Math.Clamp((map.Sensitivity / 10) * 350, 0, 350), 300, Easing.Out);
        SensivityNumber.Text = $"{map.Sensitivity:0.00}";

        HealthBar.ResizeWidthTo(Math.Clamp((map.Health / 10) * 350, 0, 350), 300, Easing.Out);
        HealthNumber.Text = $"{map.Health:0.00}";

        // Length is in milliseconds. For example 185000 ms shows as "3:05"; TimeSpan.Minutes is
        // the 0–59 part, so hours are not shown.
        TimeSpan totalTime = TimeSpan.FromMilliseconds(map.Length);
        SongLength.Text = $"{totalTime.Minutes}:{totalTime.Seconds:00}";
        // The combo counts each long element twice, so 100 short and 20 long give "140x", while
        // the tooltip counts each element once (120).
        MaxCombo.Text = $"{map.CountShort + (map.CountLong * 2)}x";
        MaxComboFlexContainer.TooltipText = Strings.System.PlatformStrings.ElementCount(map.CountShort + map.CountLong);
        MaxComboFlexContainer.TooltipDesc =
            Strings.System.MapManagerStrings.DescribeMapElements(map.CountShort, map.CountLong);
    }

    /// <summary>
    /// Checks in a fixed order: a running download or update, then absence from the library
    /// (Available), then the cached state unless the flag is set, and only then an integrity check.
    /// This method returns Downloading, Available, OutOfDate, Downloaded or the cached value, but
    /// never Unavailable directly.
    /// </summary>
    public async Task<MapState> GetMapState()
    {
        // Downloads are matched by FileName and updates by the set ID.
        if (MapManager.Downloading.Contains(FileName) || MapManager.UpdatingSets.Any(s => LoadedSet.ID == s))
        {
            return MapState.Downloading;
        }

        BeatmapSet? myMapset = MapManager.GetSetByID(LoadedSet.ID);

        // A set that is not in the local library can always be downloaded, whatever the cached
        // state says.
        if (myMapset is null) return MapState.Available;

        // Without the flag the cached value is returned as it stands, which is the enum's default
        // value if nothing has been cached yet.
        if (!MapStateChanged) return MapState;

        // The flag is cleared before the await, so calls made from later frames return the cached
        // state instead of starting another verification meanwhile.
        MapStateChanged = false;

        MapStatus status = await MapManager.VerifySetIntegrity(myMapset);

        // A NeedsUpdate status maps to OutOfDate, and every other status maps to Downloaded.
        MapState = status is MapStatus.NeedsUpdate ? MapState.OutOfDate : MapState.Downloaded;

        return MapState;
    }

    /// <summary>
    /// Works out the state in the background and then applies the colour, tooltip, label and icon
    /// on the update thread; IsInterractible relies on the label texts set here.
    /// </summary>
    private void ReloadDownloadSetButton(FlexContainer downloadButton, SpriteText text, SpriteIcon icon)
    {
        Task.Run(async () =>
        {
            MapState status = await GetMapState();

            Schedule(() =>
            {
                // A state with no case here leaves the button as it was, so its starting Error
                // label remains until a known state arrives.
                switch (status)
                {
                    case MapState.Available:
                        downloadButton.Colour = GameColors.Tertiary;
                        downloadButton.TooltipText = Strings.System.MapManagerStrings.ClickToDownload;
                        downloadButton.TooltipDesc = default;
                        text.Text = Strings.System.MapManagerStrings.DownloadMap;
                        icon.Icon = FontAwesome.Solid.Download;
                        break;
                    case MapState.Downloading:
                        downloadButton.Colour = GameColors.Secondary;
                        downloadButton.TooltipText = Strings.System.MapManagerStrings.Downloading;
                        downloadButton.TooltipDesc = Strings.System.MapManagerStrings.CheckNotifCenter;
                        text.Text = Strings.System.MapManagerStrings.Downloading;
                        icon.Icon = FontAwesome.Solid.Spinner;
                        break;
                    case MapState.Unavailable:
                        downloadButton.Colour = GameColors.Primary;
                        downloadButton.TooltipText = Strings.System.MapManagerStrings.CannotBeDownloaded;
                        downloadButton.TooltipDesc = default;
                        text.Text = Strings.System.GlobalStrings.Unavailable;
                        icon.Icon = FontAwesome.Solid.Times;
                        break;
                    case MapState.OutOfDate:
                        downloadButton.Colour = GameColors.SecondarySubtle;
                        downloadButton.TooltipText = Strings.System.MapManagerStrings.OutdatedMap;
                        downloadButton.TooltipDesc = Strings.System.MapManagerStrings.ClickToUpdate;
                        text.Text = Strings.System.MapManagerStrings.UpdateMap;
                        icon.Icon = FontAwesome.Solid.Download;
                        break;
                    case MapState.Downloaded:
                        downloadButton.Colour = GameColors.DifficultyNormal;
                        downloadButton.TooltipText = Strings.System.MapManagerStrings.InYourLibrary;
                        downloadButton.TooltipDesc = Strings.System.MapManagerStrings.ClickToSeeIt;
                        text.Text = Strings.System.MapManagerStrings.InYourLibrary;
                        icon.Icon = FontAwesome.Solid.Check;
                        break;
                }
            });
        });

    }

    /// <summary>
    /// Only the second number of "/beatmapset/&lt;a&gt;/&lt;b&gt;" is used, as a beatmap ID,
    /// because ViewMap finds the set from the beatmap. For example "/beatmapset/33/309/x" opens
    /// beatmap 309. Paths that do not match return false, and a number too large for a long makes
    /// long.Parse throw.
    /// </summary>
    internal bool OpenUrl(string internalURL)
    {
        // /beatmapset/33/309/whatever -> /beatmapset/33/309
        Regex regex = new Regex(@"^\/beatmapset\/(\d+)\/(\d+)");
        Match regMatch = regex.Match(internalURL);
        if (!regMatch.Success)
            return false;

        string beatmapID = regMatch.Groups[2].Value;

        ViewMap(long.Parse(beatmapID));
        return true;
    }

    /// <summary>
    /// Fetches the beatmap, then its set, then shows the set on the update thread. The method is
    /// async void, so any exception it throws cannot be observed by the caller.
    /// </summary>
    internal async void ViewMap(long beatmapID)
    {
        DeltaWebRequest beatmapReq = new(HttpMethod.Get, ApiUris.Beatmap(beatmapID));

        BeatmapResponse? beatmap = await beatmapReq.GetJson<BeatmapResponse>(true);

        // A failed beatmap fetch shows a red network message for 5000 and stops before the set is
        // requested.
        if (beatmap is null)
        {
            Overlays.ShowMessage(Strings.System.MapManagerStrings.CouldNotGetFromAPI, Colour4.Red, 5_000f, null, NotificationSource.Network, true);
            return;
        }

        DeltaWebRequest setReq = new(HttpMethod.Get, ApiUris.BeatmapSet(beatmap.BeatmapSetID));

        BeatmapSetResponse? set = await setReq.GetJson<BeatmapSetResponse>();

        // The same message is shown when the set cannot be fetched, and the view is left
        // unchanged.
        if (set is null)
        {
            Overlays.ShowMessage(Strings.System.MapManagerStrings.CouldNotGetFromAPI, Colour4.Red, 5_000f, null, NotificationSource.Network, true);
            return;
        }

        // ViewMapSet builds the dropdown with the linked difficulty (the set's own entry, found by
        // ID) selected and loads its stats and scores once, on the update thread.
        GlobalScheduler.Add(() => ViewMapSet(set, set.Beatmaps.Find(b => b.ID == beatmap.ID)), true);
        
    }
}
