/*
 * Provides a beatmap browser window with a search box, sort and order dropdowns, a "show
 * downloaded" switch and a scrollable result grid. A text change, dropdown change or switch toggle
 * calls BeginSearch. BeginSearch cancels the previous token source and runs Search on a pool
 * thread. Search sends a paged GET request to the beatmap search endpoint and schedules every
 * drawable change on the update thread. Results are laid out three per row, followed by a "load
 * more" tile that calls Search with continuation set to fetch the next page. The two threads share
 * the page number, the grid cursor, the end-of-search flag and SearchCancel.
 */
#pragma warning disable CS0649

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using NorlaRix.Game.Models.Online.Api.Beatmaps;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.BeatmapManager
{
    /// <summary>
    /// Taskbar module window; the button returned by GetTaskbarButton is constructed with this
    /// instance.
    /// </summary>
    public class BMMainWindow : Container, ITaskbarModuleCustom
    {
        /// <summary>
        /// Page last requested; Search resets it to 0 and then increments, so a fresh search asks
        /// for page 1 and each continuation asks for the next page.
        /// </summary>
        private int _page = 1;
        public ScrollableSection SearchResults { get; set; }
        public BlockingBox SearchingBox { get; private set; }
        public CancellationTokenSource SearchCancel { get; private set; }
        public DropDown<Sort> SortSelector { get; private set; }
        public DropDown<Order> OrderSelector { get; private set; }
        public ToggleSwitch DownloadedSwitch { get; private set; }
        public BeatmapView BeatmapView { get; private set; }
        
        /// <summary>
        /// Error panel from the latest empty or failed search; the next Search expires it.
        /// </summary>
        private Container _errorCont;

        [Resolved]
        private MapManager MapManager { get; set; }
        
        /// <summary>
        /// Grid cursor for the next tile, with column cycling 0 to 2; the fourth entry lands at row
        /// 1, column 0, i.e. X=20, Y=180.
        /// </summary>
        private int _column = 0, _row = 0;

        /// <summary>
        /// Set once a page returns no entries; no "load more" tile is added after that.
        /// </summary>
        private bool _endOfSearch = false;
        public ITaskbarButton TaskbarButton { get; set; }

        /// <summary>
        /// Starts fully transparent at a fixed 1800x950 size, centred on its parent.
        /// </summary>
        public BMMainWindow()
        {
            Width = 1800;
            Height = 950;
            Alpha = 0;
            Anchor = Anchor.Centre;
            Origin = Anchor.Centre;
            Masking = true;
            CornerRadius = 10;
        }

        /// <summary>
        /// Builds the button on first call and caches it in TaskbarButton, so later calls return
        /// the same instance.
        /// </summary>
        public ITaskbarButton GetTaskbarButton() =>
            TaskbarButton ?? (TaskbarButton = new TaskbarButton(FontAwesome.Solid.AngleDoubleDown, this)
            {
                TooltipText = MapManagerStrings.TaskbarButtonTooltip,
                TooltipDesc = MapManagerStrings.TaskbarButtonTooltipDesc
            });

        /// <summary>
        /// Supplies the dropdown label for each Sort value; any value outside the enum throws.
        /// </summary>
        private static LocalisableString GetLocalisableString(Sort sort) => sort switch
        {
            Sort.UpdatedAt => MapManagerStrings.SortUpdatedAt,
            Sort.Artist => MapManagerStrings.SortArtist,
            Sort.Title => MapManagerStrings.SortTitle,
            Sort.Favourites => MapManagerStrings.SortFavourites,
            Sort.PlayCount => MapManagerStrings.SortPlayCount,
            _ => throw new ArgumentOutOfRangeException(nameof(sort), sort, null)
        };

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Depth orders drawing, with lower values in front: the background sits at 1, behind
            // the header boxes at 0.8 and 0.7, and BeatmapView at -2 sits above everything.
            AddInternal(new BlockingBox {Colour = GameColors.Background, RelativeSizeAxes = Axes.Both, Depth = 1});
            AddInternal(BeatmapView = new BeatmapView {Depth = -2});
            AddInternal(new Box{Colour = GameColors.Foreground1, Depth = 0.8f, Width = 1800, Height = 160 });
            AddInternal(new Box{Colour = GameColors.Secondary, Depth = 0.7f, Width = 1800, Height = 5, Y = 155 });
            
            var textBox = new NorlaRixTextBox
            {
                Width = 400,
                Height = 70,
                X = 50,
                Y = 50,
                BackgroundColour = GameColors.Background,
                PlaceholderText = MapManagerStrings.SearchTerms,
                CommitOnFocusLost = false
            };
            // Every keystroke starts a new search, cancelling the one before it.
            textBox.OnTextChanged = () =>
            {
                BeginSearch(textBox.Text);
            };
            
            // Labels and values come from every Sort value, with UpdatedAt selected initially.
            AddInternal(SortSelector = new DropDown<Sort>(Enum.GetValues<Sort>().ToDictionary(GetLocalisableString, s => s), Sort.UpdatedAt)
            {
                Width = 200, Height = 50, Y = 60, X = 490, Depth = -1
            });
            SortSelector.OnChange += () =>
            {
                BeginSearch(textBox.Text);
            };
            
            AddInternal(OrderSelector = new DropDown<Order>(new Dictionary<LocalisableString, Order>
            {
                {GlobalStrings.Ascending, Order.Ascending},
                {GlobalStrings.Descending, Order.Descending},
            }, Order.Descending)
            {
                Width = 200, Height = 50, Y = 60, X = 710, Depth = -1
            });
            OrderSelector.OnChange += () =>
            {
                BeginSearch(textBox.Text);
            };
            
            AddInternal(DownloadedSwitch = new ToggleSwitch(GameColors.Secondary)
            {
                Width = 50, 
                Height = 30,
                Origin = Anchor.CentreLeft,
                Y = 85,
                X = 930
            });
            // The switch starts on, so already downloaded sets are shown; State is set before the
            // OnChange handler is attached.
            DownloadedSwitch.State = true;
            DownloadedSwitch.OnChange += () =>
            {
                BeginSearch(textBox.Text);
            };
            
            AddInternal(new SpriteText
            {
                Text = MapManagerStrings.ShowDownloadedMaps,
                Origin = Anchor.CentreLeft,
                Y = 85,
                X = 985,
                Font = new FontUsage("Varela", 30)
            });
            
            // Covers the results area (160 to 950 vertically) at depth -1, in front of
            // SearchResults, and is made visible while a request is in flight.
            AddInternal(SearchingBox = new BlockingBox
            {  
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Width = 1800,
                Height = 790,
                Y = 160,
                Depth = -1,
                Alpha = 0
            });
            SearchingBox.Child.Colour = Colour4.Black.Opacity(0.7f);
            SearchingBox.Add(new LoadingIcon
            {
                Size = new Vector2(50),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            });
            
            AddInternal(SearchResults = new ScrollableSection(Direction.Vertical)
            {
                Width = 1800,
                Height = 790,
                Y = 160
            });
            
            AddInternal(textBox);
            
            // Loads the first page with an empty query as soon as the window is built.
            BeginSearch();
        }
        
        public string SearchQuery { get; set; }
        
        /// <summary>
        /// Cancelling the old source makes its pending scheduled work return early; the token is
        /// also passed to Task.Run, so a search cancelled before it starts never runs.
        /// </summary>
        public void BeginSearch(string query = "")
        {
            SearchQuery = query;
            SearchCancel?.Cancel();
            SearchCancel = new CancellationTokenSource();
            Task.Run(() => Search(query, SearchCancel.Token), SearchCancel.Token);
        }

        /// <summary>
        /// Runs on a pool thread, so every drawable change is wrapped in Schedule to run on the
        /// update thread. The page number is written here directly, while the grid position is
        /// reset on the update thread before the scheduled grid builder reads it.
        /// </summary>
        public async Task Search(string query, CancellationToken tok, bool continuation = false)
        {
            Schedule(() =>
            {
                SearchingBox.Alpha = 1;
                _errorCont?.Expire(false);
                // Only a fresh search clears the grid and resets the cursor; a continuation keeps
                // existing tiles and appends after them.
                if (!continuation)
                {
                    SearchResults.Clear();
                    _row = 0;
                    _column = 0;
                    _endOfSearch = false;
                }

            });
            if (!continuation)
            {
                _page = 0;
            }
            _page++;
            // Translates the selected Sort into the term sent to the API; a Sort without an entry
            // here throws KeyNotFoundException.
            var sortMap = new Dictionary<Sort, string>
            {
                { Sort.UpdatedAt, "updated_at" },
                { Sort.Artist, "artist" },
                { Sort.Title, "title" },
                { Sort.Favourites, "favourites" },
                { Sort.PlayCount, "play_count" },
            };
            var actualSortTerm = sortMap[SortSelector.Selected];
            // For example, query "abc", Title, Descending on a fresh search gives query=abc,
            // sort=title, desc=true, page=1, limit=25.
            var queryParams = new Dictionary<string, string>
            {
                {"query", query},
                {"sort", actualSortTerm},
                {"desc", OrderSelector.Selected == Order.Descending ? "true" : "false"},
                {"page", _page.ToString()},
                {"limit", "25"}
            };

            var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.BeatmapSearch, queryParams);
            await request.AsyncPerform();


            Colour4 col = Colour4.White;
            LocalisableString errorLabel = "";
            
            // Cancellation is checked only after the request returns; a cancelled search hides the
            // loading box and leaves the results untouched.
            if (tok.IsCancellationRequested)
            {
                Schedule(() =>
                {
                    SearchingBox.Alpha = 0;
                });
                return;
            }

            BeatmapSetResponse[] responses;
            // Covers both a null response and a non-success status. A failed continuation sets no
            // error label, so it reaches the grid builder with zero responses, which marks the end
            // of the search and silently stops paging.
            if (request.Response is not { IsSuccessStatusCode: true })
            {
                if (continuation == false)
                {
                    col = Colour4.Red;
                    errorLabel = ServerStrings.ServerUnknownError;
                }
                responses = [];
            }
            else
            {
                responses = await request.GetJson<BeatmapSetResponse[]>(false);
                // An empty first page shows "nothing found" in white, while an empty later page
                // only ends paging.
                if (responses.Length == 0 && !continuation)
                {
                    errorLabel = GlobalStrings.NothingFound;
                }
            }

            // Any error label ends the search here with the panel, before the grid builder runs.
            if (!(LocalisableString.IsNullOrEmpty(errorLabel)))
            {
                Schedule(() =>
                {
                    // Checked again because a newer search may have started before the update
                    // thread runs this.
                    if (tok.IsCancellationRequested)
                    {
                        return;
                    }
                    // Stored so the next Search call can expire the panel.
                    AddInternal(_errorCont = new Container()
                    {
                        Size = new Vector2(500, 400),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Masking = true,
                        CornerRadius = 20,
                        Children =
                        [
                            new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = Colour4.Black,
                                Alpha = 0.5f
                            },
                            new SpriteIcon
                            {
                                Icon = FontAwesome.Solid.ExclamationTriangle,
                                Size = new Vector2(50),
                                Anchor = Anchor.Centre,
                                Origin = Anchor.Centre,
                                Colour = col,
                                Y = -50
                            },
                            new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30))
                            {
                                Text = errorLabel,
                                Anchor = Anchor.Centre,
                                Origin = Anchor.Centre,
                                Width = 400,
                                Colour = col,
                                TextAnchor = Anchor.Centre,
                                Y = 50
                            }
                        ]
                    });

                });
                Schedule(() =>
                {
                    SearchingBox.Alpha = 0;
                });
                return;
            }
            
            Schedule(() =>
            {
                if (tok.IsCancellationRequested)
                {
                    return;
                }
                // No entries means the server has nothing further for this query.
                if (responses.Length == 0)
                {
                    _endOfSearch = true;
                }
                foreach (var response in responses)
                {
                    // With the switch off, sets MapManager already knows are skipped; skipped sets
                    // do not advance the cursor, so the grid has no gaps.
                    if (!DownloadedSwitch.State)
                    {
                        if (MapManager.GetSetByID(response.ID) is not null)
                        {
                            continue;
                        }
                    }
                    // Rows are 160 apart and columns 585 apart, so column 2 of row 0 sits at
                    // X=1190, Y=20.
                    var entry = new BeatmapSetEntry(response)
                    {
                        Y = 20 + _row*(130+30), X = 20 + _column*585
                    };
                    SearchResults.Add(entry);

                    // Wraps after the third column, giving three tiles per row.
                    if (_column == 2)
                    {
                        _column = 0;
                        _row++;
                    }
                    else
                    {
                        _column++;
                    }
                }

                // The tile takes the next free cell but does not advance the cursor, so the first
                // entry of the next page fills that cell once the tile expires.
                if (_endOfSearch == false)
                {
                    FlexContainer loadMore = new()
                    {
                        Width = 575,
                        Height = 150,
                        Y = 20 + _row*(130+30),
                        X = 20 + _column*585,
                        Masking = true,
                        Colour = GameColors.Secondary,
                        CornerRadius = 20,
                        Margin = new MarginPadding{Bottom=10}
                    };
                    loadMore.Add(new Box {RelativeSizeAxes = Axes.Both,Colour = Colour4.White});
                    loadMore.Add(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30, "Bold"))
                    {
                        AutoSizeAxes = Axes.Both,
                        MaximumSize = loadMore.Size * 0.9f,
                        Text = MapManagerStrings.LoadMore,

                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Colour = Colour4.Black
                    });


                    // Hovering swaps the tile colour instantly (duration 0) between white and
                    // Secondary.
                    loadMore.OnHoverEvent += _ => loadMore.FadeColour(Colour4.White, 0);
                    loadMore.OnHoverLostEvent += _ => loadMore.FadeColour(GameColors.Secondary, 0);

                    loadMore.OnClickEvent += _ =>
                    {
                        // The tile removes itself on click, so each tile can trigger only one
                        // continuation.
                        loadMore.Expire(false);
                        if (_endOfSearch)
                        {
                            return;
                        }
                        // The old source is replaced without being cancelled; storing the new one
                        // lets a later BeginSearch cancel this continuation. Search is called
                        // directly from the click handler and is not awaited.
                        SearchCancel = new CancellationTokenSource();
                        Search(SearchQuery, SearchCancel.Token, true);
                    };

                    SearchResults.Add(loadMore);
                }

                // Starts image loading for every BeatmapSetEntry now in the results, including
                // entries from earlier pages, through TaskUtils.RunTasksConcurrently with 4 as its
                // second argument.
                TaskUtils.RunTasksConcurrently(SearchResults.Children.OfType<BeatmapSetEntry>()
                    .Select(x => new Func<Task>(x.LoadImages)), 4);
                // Hides the loading overlay only after the grid and the "load more" tile have been
                // added.
                SearchingBox.Alpha = 0;
                
            });
        }

        /// <summary>
        /// Only Descending sends desc=true; any other value sends false.
        /// </summary>
        public enum Order
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Each value needs a case in GetLocalisableString and an entry in the API sort map inside
        /// Search, or building the window or searching throws.
        /// </summary>
        public enum Sort
        {
            UpdatedAt,
            Artist,
            Title,
            Favourites,
            PlayCount
        }
    }
}
