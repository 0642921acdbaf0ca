/*
 * Shows one online beatmap set as a clickable card with its artist, title, uploader name,
 * difficulty markers, background and thumbnail, plus a quick-action button in the corner. Load
 * builds the whole layout from Source. LoadImages is public and not called from Load, so the
 * textures and uploader name appear only once it is invoked, and each result is handed back to the
 * update thread through Schedule. Hovering refreshes the cached _state from local MapManager data,
 * and Update restyles the button from it every frame while hovered. The button and a double-click
 * either start a download or open the downloaded set, depending on the current screen.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Screens;
using osuTK;
using NorlaRix.Common;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online.Api.Beatmaps;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Utils;

#nullable disable
namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.BeatmapManager
{
    public class BeatmapSetEntry : Container
    {
        /// <summary>
        /// Faint full-card image: alpha 0 until its texture arrives, 0.15 at rest and 0.2 while
        /// hovered.
        /// </summary>
        private Sprite _background;
        private Sprite _thumbnail;
        private SpriteText _userName;
        /// <summary>
        /// Cached availability that Update uses to style the button. It stays null until the first
        /// hover or a finished download, and null is drawn as Unavailable.
        /// </summary>
        private MapState? _state;

        public BeatmapSetResponse Source { get; }

        /// <summary>
        /// Cancelled and disposed in Dispose; LoadImages and its user callback check it so that
        /// work finishing late stops early.
        /// </summary>
        public CancellationTokenSource CancelSource { get; }
        [Resolved]
        private TextureStore TextureStore { get; set; }

        [Resolved]
        private MapManager MapManager { get; set; }
        [Resolved]
        private ModulesOverlay Modules { get; set; }
        [Resolved]
        private OverlayManager Overlays { get; set; }
        [Resolved]
        private AudioManager AudioManager { get; set; }
        [Resolved]
        private GameBase GameBase { get; set; }
        [Resolved]
        private OnlineClient OnlineClient { get; set; }
        /// <summary>
        /// Key looked up in MapManager.Downloading and passed to DownloadMap. Example: ID 42, Title
        /// "Song", Artist "Band" gives "42 - Song [Band].ddz", with the artist in the brackets.
        /// </summary>
        public string FileName
        {
            get
            {
                return $"{Source.ID} - {Source.Title} [{Source.Artist}].ddz";
            }
        }
        public QuadrilaterSprite DownloadLabel { get; private set; }
        public FlexContainer QuickDownloadButton { get; private set; }
        public SpriteIcon DownloadIcon { get; private set; }
        public AutoScrollContainer AutoScrollArtist { get; private set; }
        public AutoScrollContainer AutoScrollTitle { get; private set; }
        public BeatmapSetEntry(BeatmapSetResponse s) {
            Source = s;
            CancelSource = new CancellationTokenSource();
            Margin = new MarginPadding { Bottom = 10 };
        }
        /// <summary>
        /// Full availability check. An active download or set update is tested first, so a set that
        /// is both stored locally and being updated reports Downloading. Only a locally present set
        /// goes through the integrity check, which decides between OutOfDate and Downloaded.
        /// </summary>
        private async Task<MapState> GetMapState()
        {
            if (MapManager.Downloading.Contains(FileName) || MapManager.UpdatingSets.Contains(Source.ID))
                return MapState.Downloading;

            var local = MapManager.GetSetByID(Source.ID);
            if (local == null)
                return MapState.Available;

            var status = await MapManager.VerifySetIntegrity(local, false);
            return status == MapStatus.NeedsUpdate
                ? MapState.OutOfDate
                : MapState.Downloaded;
        }
        /// <summary>
        /// Synchronous variant for input handlers that cannot await. It skips the integrity check,
        /// so it returns Downloading, Available or Downloaded but never OutOfDate.
        /// </summary>
        private MapState GetLocalMapState()
        {
            if (MapManager.Downloading.Contains(FileName) || MapManager.UpdatingSets.Contains(Source.ID))
                return MapState.Downloading;

            var local = MapManager.GetSetByID(Source.ID);
            if (local == null)
                return MapState.Available;
            return MapState.Downloaded;
        }
        [BackgroundDependencyLoader]
        private void Load() {
            // Masking with a corner radius of 20 clips every child, the background included, to
            // the rounded 575 by 150 card.
            Masking = true;
            CornerRadius = 20;
            Width = 575;
            Height = 150;

            // A larger Depth draws further back, so 0.9 puts this image in front of the black box
            // at depth 1 but behind the text and markers.
            _background = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                FillMode = FillMode.Fill,
                Alpha = 0,
                Depth = 0.9f,
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight
            };
            AddInternal(_background);

            AddInternal(new Box // dark area behind mapset thumbnail
            {
                RelativeSizeAxes = Axes.Both,
                Colour = osu.Framework.Graphics.Colour4.Black,
                Depth = 1
            });

            _thumbnail = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                FillMode = FillMode.Fill,
                Alpha = 0,
                Depth = 0.8f,
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight
            };
            // The right edge sits at X 75 from the left centre and the box is 130 wide, so it
            // spans -55 to 75. The card's masking cuts off its left 55 pixels.
            var border = new Container // dark area around mapset thumbnail outline
            {
                Size = new Vector2(130),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreRight,
                CornerRadius = 20,
                Masking = true,
                X = 75,
                Child = _thumbnail
            };
            AddInternal(border);

            // Artist Container
            AutoScrollArtist = new AutoScrollContainer(Direction.Horizontal)
            {
                Height = 50,
                Width = 420,
                X = 150,
                Y = 10,
                DoScroll = false,

                WaitTime = 1500,
                ScrollSpeed = 0.2f
            };
            // DoScroll starts false. OnHover and OnHoverLost switch it on and off, so long names
            // scroll only while the card is hovered.
            AddInternal(AutoScrollArtist);
            AutoScrollArtist.Add(new SpriteText {
                Text = Source.Artist,
                Font =  new FontUsage("Varela", 45),
                Colour = GameColors.Secondary
            });
            // Title Container
            AutoScrollTitle = new AutoScrollContainer(Direction.Horizontal)
            {
                Height = 50,
                Width = 420,
                X = 150,
                Y = 45,
                DoScroll = false,

                WaitTime = 1500,
                ScrollSpeed = 0.2f
            };
            AddInternal(AutoScrollTitle);
            AutoScrollTitle.Add(new SpriteText {
                Text = Source.Title,
                Font = new FontUsage("Varela", 40)
            });
            // User
            AddInternal(_userName = new SpriteText
            {
                Font = new FontUsage("Varela", 30),
                X=150,Y=80,
                Colour = GameColors.Primary
            });
            // Markers alternate between two triangles, each made from a quad with one vertex
            // repeated. The first points down and the second points up. Each marker moves along by
            // (size + 5) / 2 = 17.5 pixels while being 30 wide, so neighbours interlock: X is 165,
            // 182.5, 200 for counts 0, 1, 2.
            bool invertState = false;
            int count = 0;
            float size = 30;
            // Sorted by ascending rating, so the easiest difficulty is leftmost. The tooltip
            // rounds the rating to two decimals, for example 3.456 becomes "3.46".
            foreach (var i in Source.Beatmaps.OrderBy(s => s.DifficultyRating))
            {
                Quad quad = new Quad(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1), new Vector2(0.5f, 1));
                if (invertState)
                {
                    quad = new Quad(new Vector2(0, 1), new Vector2(0.5f, 0), new Vector2(0, 1), new Vector2(1, 1));
                }
                var entry = new QuadrilaterSprite(quad)
                {
                    Size = new Vector2(size),
                    Origin = Anchor.CentreLeft,
                    X = 150 + size / 2 + (count * (size + 5) / 2),
                    Y = 125,
                    Colour = MapManager.GetDiffColour(i.DifficultyRating),
                    TooltipText = i.DifficultyName,
                    TooltipDesc = $"Diff Rating: {i.DifficultyRating:0.00}"
                };
                AddInternal(entry);
                count++;
                invertState = !invertState;
            }
            // Hidden at Alpha 0 until hover, with Depth -1 so it draws above the other children.
            // Its label is the triangle bottom-left, top-right, bottom-right, which fills the
            // lower-right half of the 60-pixel square. The icon sits 10 pixels up and left from
            // the right centre inside it.
            AddInternal(QuickDownloadButton = new FlexContainer()
            {
                Size = new Vector2(60),
                Anchor = Anchor.CentreRight,
                Origin = Anchor.CentreRight,
                Alpha = 0,
                Children = new Drawable[]
                {
                    DownloadLabel = new QuadrilaterSprite(new Quad(
                        new Vector2(0, 1), new Vector2(1, 0), 
                        new Vector2(0, 1), new Vector2(1)
                        ))
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1
                    },
                    DownloadIcon = new SpriteIcon
                    {
                        Anchor = Anchor.CentreRight,
                        Origin = Anchor.CentreRight,
                        Size = new Vector2(20),
                        X = -10,
                        Y = -10,
                        Depth = -1
                    }
                },
                Depth = -1
            });
            // The button runs the same action as double-clicking the card.
            QuickDownloadButton.OnClickEvent += _ =>
            {
                QuickDownloadButtonClick();
            };

        }
        /// <summary>
        /// Nothing is fetched if the entry is already disposed or cancelled. The uploader lookup is
        /// not awaited, so it runs alongside the texture loads. Its callback checks cancellation
        /// again and applies the name through Schedule, and only when a user came back.
        /// </summary>
        public async Task LoadImages()
        {
            if (IsDisposed||(CancelSource?.IsCancellationRequested ?? false))
                return;
            OnlineClient.GetUser(Source.UserID).ContinueWith(t => {
                if (IsDisposed||(CancelSource?.IsCancellationRequested ?? false))
                    return;
                if (t.Result != null)
                    Schedule(() =>
                    {
                        _userName.Text = t.Result.Name;
                    });
            });
            // A missing asset ID is sent as -1. If no texture is returned, the local
            // background.png is used instead.
            var bgTex = await TextureStore.GetAsync(ApiUris.GetBeatmapAsset(Source.BackgroundAssetID ?? -1L));
            if (bgTex == null)
            {
                bgTex = await TextureStore.GetAsync("background.png");
            };
            // The entry may have been disposed during the await, so the scheduled update checks
            // IsDisposed first. The fade target of 0.15 matches the value OnHoverLost restores.
            Schedule(() =>
            {
                if (IsDisposed)
                    return;

                _background.Texture = bgTex;
                _background.FadeTo(0.15f, 300);
            });
            // Same fallback pattern for the thumbnail, using default.png, which then fades fully
            // in.
            var tbTex = await TextureStore.GetAsync(ApiUris.GetBeatmapAsset(Source.ThumbnailAssetID ?? -1L));
            if (tbTex == null)
            {
                tbTex = await TextureStore.GetAsync("default.png");
            }
            Schedule(() =>
            {
                if (IsDisposed)
                    return;

                _thumbnail.Texture = tbTex;
                _thumbnail.FadeIn(300);
            });
        }
        /// <summary>
        /// Opens this set in the beatmap manager module's detail view and returns true to consume
        /// the click.
        /// </summary>
        protected override bool OnClick(ClickEvent e)
        {
            base.OnClick(e);
            Modules.BeatmapManager.BeatmapView.ViewMapSet(Source);
            return true;
        }
        /// <summary>
        /// A double-click also runs the quick action, on top of the usual click handling.
        /// </summary>
        protected override bool OnDoubleClick(DoubleClickEvent e)
        {
            QuickDownloadButtonClick();
            return base.OnDoubleClick(e);
        }
        /// <summary>
        /// Chooses the action from the synchronous local state. Downloading, or any other state,
        /// does nothing.
        /// </summary>
        private void QuickDownloadButtonClick()
        {
            var current = GetLocalMapState();
            switch (current)
            {
                case MapState.Available:
                    // Makes the label fully opaque at once. The download runs through
                    // TaskUtils.LongRun, and afterwards _state is recomputed with the integrity
                    // check so Update shows the new status.
                    DownloadLabel.FadeTo(1, 0);
                    TaskUtils.LongRun(async () =>
                    {
                        await MapManager.DownloadMap(FileName, Source.ID, true);
                        _state = await GetMapState();
                    });
                    break;
                case MapState.Downloaded:
                    // For a downloaded set the action depends on the active screen. From the main
                    // menu it starts the set's song and pushes song selection. In song selection
                    // it selects the set directly. CloseAll then hides the modules so that screen
                    // can be seen. Any other screen shows a message naming the screen's type.
                    var screen = GameBase.ScreenManager.CurrentScreen;
                    switch(screen)
                    {
                        case Screens.MainMenu mm:
                            AudioManager.StartSong(MapManager.GetSetByID(Source.ID), true, true);
                            mm.Push(new Screens.SongSelection());
                            Modules.CloseAll();
                            break;
                        case Screens.SongSelection ss:
                            ss.SetMapset(MapManager.GetSetByID(Source.ID), moveDown: true);
                            Modules.CloseAll();
                            break;
                        default:
                            Overlays.ShowMessage(Localisation.Strings.System.MapManagerStrings.CantSeeMapFrom(screen.GetType().Name), GameColors.Secondary, 5000,source: NotificationSource.System);
                            break;
                    }
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Cancelling before Dispose means the cancellation checks in LoadImages and its callback
        /// see the token as cancelled.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                CancelSource?.Cancel();
                CancelSource?.Dispose();
            }
            base.Dispose(isDisposing);
        }
        /// <summary>
        /// Brightens the background, shows the button, starts name scrolling and refreshes _state
        /// from local data for Update to use.
        /// </summary>
        protected override bool OnHover(HoverEvent e) {
            _background.FadeTo(0.2f, 100);
            QuickDownloadButton.FadeTo(1, 100);
            AutoScrollArtist.DoScroll = true;
            AutoScrollTitle.DoScroll = true;

            _state = GetLocalMapState();
            base.OnHover(e);
            return true;
        }
        /// <summary>
        /// Reverses the hover visuals. _state is left as it was.
        /// </summary>
        protected override void OnHoverLost(HoverLostEvent e) {
            _background.FadeTo(0.15f, 100);
            QuickDownloadButton.FadeTo(0, 100);
            AutoScrollArtist.DoScroll = false;
            AutoScrollTitle.DoScroll = false;
            base.OnHoverLost(e);
        }
        /// <summary>
        /// Styling runs only while the card is hovered, since the button is transparent otherwise.
        /// A null _state falls through to the Unavailable look with a cross icon.
        /// </summary>
        protected override void Update()
        {
            if (IsHovered)
            {
                switch (_state ?? MapState.Unavailable)
                {
                    case MapState.Available:
                        DownloadLabel.Colour = GameColors.Tertiary;
                        QuickDownloadButton.TooltipText = Localisation.Strings.System.MapManagerStrings.DownloadMap;
                        QuickDownloadButton.TooltipDesc = null;
                        DownloadIcon.Icon = FontAwesome.Solid.Download;
                        break;
                    case MapState.Downloaded:
                        DownloadLabel.Colour = GameColors.DifficultyNormal;
                        QuickDownloadButton.TooltipText = Localisation.Strings.System.MapManagerStrings.InYourLibrary;
                        QuickDownloadButton.TooltipDesc = Localisation.Strings.System.MapManagerStrings.ClickToSeeIt;
                        DownloadIcon.Icon = FontAwesome.Solid.Check;
                        break;
                    case MapState.Downloading:
                        DownloadLabel.Colour = GameColors.Secondary;
                        QuickDownloadButton.TooltipText = Localisation.Strings.System.MapManagerStrings.Downloading;
                        QuickDownloadButton.TooltipDesc = Localisation.Strings.System.MapManagerStrings.CheckNotifCenter;
                        DownloadIcon.Icon = FontAwesome.Solid.Spinner;
                        break;
                    case MapState.Unavailable:
                        DownloadLabel.Colour = GameColors.Primary;
                        QuickDownloadButton.TooltipText = Localisation.Strings.System.GlobalStrings.Unavailable;
                        QuickDownloadButton.TooltipDesc = Localisation.Strings.System.GlobalStrings.CannotBeDownloaded;
                        DownloadIcon.Icon = FontAwesome.Solid.Times;
                        break;
                    case MapState.OutOfDate:
                        DownloadLabel.Colour = GameColors.SecondarySubtle;
                        QuickDownloadButton.TooltipText = Localisation.Strings.System.MapManagerStrings.OutdatedMap;
                        QuickDownloadButton.TooltipDesc = Localisation.Strings.System.MapManagerStrings.ClickToUpdate;
                        DownloadIcon.Icon = FontAwesome.Solid.Download;
                        break;
                }
                // Only Downloaded and Available have an action, so only they get the inverted
                // white label and black icon when the pointer is over the button. Every other case
                // resets the icon to white.
                if (QuickDownloadButton.IsHovered && new MapState[] { MapState.Downloaded, MapState.Available }.Contains(_state ?? MapState.Unavailable))
                {
                    DownloadLabel.Colour = osu.Framework.Graphics.Colour4.White;
                    DownloadIcon.Colour = osu.Framework.Graphics.Colour4.Black;
                }
                else
                {
                    DownloadIcon.Colour = osu.Framework.Graphics.Colour4.White;
                }

            }
            base.Update();
        }
    }
}
