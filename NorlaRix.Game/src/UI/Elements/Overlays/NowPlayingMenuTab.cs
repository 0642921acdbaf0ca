/*
 * Shows the current song in a bottom-right panel, with its thumbnail, artist, title, elapsed and
 * total time, and a progress bar along the bottom. Load only builds the layout, and the data comes
 * from Update, which polls MapManager and AudioManager every frame. When the set there differs
 * from CurrentSet, UpdateSongInfos refreshes the labels and starts a background thumbnail load.
 * That load's result is applied back on the update thread. One CancellationTokenSource field is
 * shared across these calls, so each new song cancels the previous fetch.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Overlays
{
    public partial class NowPlayingMenuTab : Container
    {
        /// <summary>
        /// Replaced on every UpdateSongInfos call, after the earlier one is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        public BeatmapSet CurrentSet { get; private set; }
        public Sprite Thumbnail { get; private set; }
        public SpriteText Artist { get; private set; }
        public SpriteText Title { get; private set; }
        [Resolved]
        private TextureStore TextureStore { get; set; }
        public Box Progress { get; private set; }
        public SpriteText ProgressText { get; private set; }
        public SpriteText TotalLengthText { get; private set; }
        [Resolved]
        private MapManager MapManager { get; set; }
        [Resolved]
        private AudioManager AudioManager { get; set; }
        public AutoScrollContainer ArtistScroll { get; private set; }
        public AutoScrollContainer TitleScroll { get; private set; }

        /// <summary>
        /// Size, anchoring and masking are set here, so the edge glow and the 10 px rounding apply
        /// to the whole 500 by 180 panel.
        /// </summary>
        public NowPlayingMenuTab()
        {
            Anchor = Anchor.BottomRight;
            Origin = Anchor.BottomRight;
            Width = 500;
            Height = 180;

            Masking = true;
            CornerRadius = 10;

            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Glow,
                Radius = 30,
                Colour = Colour4.Black.Opacity(0.5f)
            };
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            AddInternal(new BlockingBox
            {
                Colour = GameColors.Background,
                Masking = true,
                CornerRadius = 10,
                Width = 500,
                Height = 170,
            });
            AddInternal(new BlockingBox
            {
                Colour = GameColors.Foreground2,
                Masking = true,
                CornerRadius = 10,
                Depth = 1,
                Width = 499,
                Height = 40,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre
            });
            // Width is relative on X, so Update writes the played fraction, from 0 to 1, straight
            // into Width.
            AddInternal(
                Progress = new Box
                {
                    Colour = GameColors.Secondary,
                    Depth = 1,
                    Height = 40,
                    Anchor = Anchor.BottomLeft,
                    Origin = Anchor.BottomLeft,
                    RelativeSizeAxes = Axes.X,
                }
            );

            // The default texture shows until the first song's thumbnail arrives.
            AddInternal(new Container
            {
                Width = 150,
                Height = 150,
                X = 10,
                Y = -5,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Masking = true,
                CornerRadius = 10,
                BorderColour = Colour4.White,
                BorderThickness = 3,
                Child = Thumbnail = new()
                {
                    Size = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    FillMode = FillMode.Fill,
                    Texture = TextureStore.Get("default.png"),
                },
            });
            var textContainer = new Container
            {
                AutoSizeAxes = Axes.Y,
                Width = 310,
                X = 170,
                Y = -5,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
            };
            AddInternal(textContainer);
            // Running offset for the stacked text rows: the header at 0, the artist at 25, the
            // title at 60 and the two time labels at 110.
            float y = 0;
            textContainer.Add(new SpriteText
            {
                Text = MainMenuStrings.NowPlaying,
                Colour = GameColors.Secondary,
                Font = new FontUsage("Varela", 30),
                Y = y,
            });
            y += 25;
            textContainer.Add(
                ArtistScroll = new AutoScrollContainer(Direction.Horizontal)
                {
                    Height = 50,
                    Y = y,
                    RelativeSizeAxes = Axes.X,
                    Child = Artist = new SpriteText
                    {
                        Font = new FontUsage("Varela", 40, "Bold"),
                    },
                }
            );
            y += 35;
            textContainer.Add(
                TitleScroll = new AutoScrollContainer(Direction.Horizontal)
                {
                    Height = 40,
                    Y = y,
                    RelativeSizeAxes = Axes.X,
                    Child = Title = new SpriteText
                    {
                        Font = new FontUsage("Varela", 40),
                    },
                }
            );
            y += 50;

            // Elapsed and total time share one row, one anchored to the left edge of the 310-wide
            // container and one to the right.
            textContainer.Add(ProgressText = new SpriteText
            {
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                Text = "0:00",
                Font = new FontUsage("Varela", 30),
                Y = y,
            });
            textContainer.Add(TotalLengthText = new()
            {
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Text = "0:00",
                Font = new FontUsage("Varela", 30),
                Y = y,
            });
        }

        /// <summary>
        /// Requires CurrentSet and CurrentTrack to be non-null, and Update checks both before
        /// calling. The labels and total length change at once, while the thumbnail stays hidden
        /// until its texture loads.
        /// </summary>
        public void UpdateSongInfos()
        {
            // Cancelling the previous source signals any older thumbnail fetch that is still
            // running when songs change quickly.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            Title.Text = CurrentSet.Title;
            Artist.Text = CurrentSet.Artist;
            var time = TimeSpan.FromMilliseconds(AudioManager.CurrentTrack.Length);
            // The mm\:ss format prints the minutes and seconds components, so a 125000 ms track
            // shows 02:05.
            TotalLengthText.Text = $"{time:mm\\:ss}";
            Thumbnail.Alpha = 0;
            TitleScroll.ResetScrolling();
            ArtistScroll.ResetScrolling();
            // The fetch runs off the update thread. If the set's thumbnail yields null, the
            // default texture is requested instead.
            Task.Run(async () => {
                var tex = await TextureStore.GetAsync(CurrentSet.Thumbnail, _cancellationTokenSource.Token)
                    ?? await TextureStore.GetAsync("Default.png", _cancellationTokenSource.Token);
                // Schedule hands the texture back to the update thread, where this drawable's
                // properties are changed.
                Schedule(() =>
                {
                    Thumbnail.Texture = tex;
                    Thumbnail.FadeIn(300);
                });
            });
        }

        protected override void Update()
        {
            base.Update();
            // Nothing updates until there is a set and a track with a non-zero length. This check
            // also keeps the division below from dividing by zero.
            if (MapManager.CurrentSet == null || AudioManager.CurrentTrack == null || AudioManager.CurrentTrack.Length == 0) return;
            // This is a reference comparison: a new set object triggers one full refresh, and
            // later frames only move the progress.
            if (MapManager.CurrentSet != CurrentSet)
            {
                CurrentSet = MapManager.CurrentSet;
                UpdateSongInfos();
            }
            var time = TimeSpan.FromMilliseconds(AudioManager.CurrentTrack.CurrentTime);
            ProgressText.Text = $"{time:mm\\:ss}";
            // For example, 30000 ms played of 120000 gives 0.25, so the bar covers a quarter of
            // the panel width.
            float x = (float)(AudioManager.CurrentTrack.CurrentTime / AudioManager.CurrentTrack.Length);
            // Keeps NaN or infinity from the division out of the bar's width.
            if (!float.IsFinite(x)) x = 0;
            Progress.Width = x;
        }
    }
}
