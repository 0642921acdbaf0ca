/*
 * Drives the song selection screen, which has two views: an upper one for picking a beatmap set
 * from a searchable list, and a lower one for picking a difficulty and viewing its stats and
 * scores. Load builds every drawable once, off the update thread, and ends by applying the current
 * set. Selecting a set in the list calls SetMapset, which swaps the art and text and rebuilds the
 * difficulty buttons via LoadDiffs. Picking a difficulty calls SetDiff, which updates the stat
 * bars and starts LoadScores. LoadScores reads scores from local storage or the web API, depending
 * on the selected score source, and posts every drawable change back through Schedule.
 */
using System.Net.Http;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Performance.Difficulty;
using NorlaRix.Game.Models.Online;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Sprites;
using Container = osu.Framework.Graphics.Containers.Container;
using BindableFloat = osu.Framework.Bindables.BindableFloat;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Graphics.Lines;
using NorlaRix.Game.UI.Elements.SongSelection;
using NorlaRix.Game.Online;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Utils;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using osu.Framework.Graphics.Textures;
using osu.Framework.Screens;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osuTK;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.UserInterface;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Localisation;
using osu.Framework.Input.Events;
using NorlaRix.Game.Platform;
using NorlaRix.Game.UI.Elements.SongSelection.Playlists;
using NorlaRix.Game.Platform.Providers;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics.Rendering;
using Key = osuTK.Input.Key;
using KeyboardState = osuTK.Input.KeyboardState;
using Colour4 = osu.Framework.Graphics.Colour4;
using Color4 = osuTK.Graphics.Color4;
using Screen = osu.Framework.Screens.Screen;
using Score = NorlaRix.Common.Beatmaps.Scores.Score;
using NorlaRix.Game.Constants;
using Strings = NorlaRix.Game.Localisation.Strings;
using NorlaRix.Common.Enums;
using Mods = NorlaRix.Common.Enums.Mods;
namespace NorlaRix.Game.UI.Screens {
	public partial class SongSelection : Screen {
		/// <summary>
		/// Where LoadScores reads scores from. It starts as Online, and OnlineScoresButton is built
		/// already coloured to match that. SetScoreSource switches it back to Local when there is
		/// no live connection.
		/// </summary>
		private Sources _scoreSources = Sources.Online;

		/// <summary>
		/// Accent colour used for the lower bar buttons, the metadata boxes and whichever score
		/// source button is selected. Derived screens can override it.
		/// </summary>
		protected virtual Colour4 ColourScheme { get; } = GameColors.Secondary;

		[Resolved]
		protected ModulesOverlay Modules { get; private set; }

		public enum Sources {
			Local,
			Online
		}

		/// <summary>
		/// True when the Auto bit is set in GameBase.Mods. It is read each time a Player is pushed,
		/// so changes made in the mod menu apply to the next play.
		/// </summary>
		public bool Auto => (GameBase.Mods & Mods.Auto) != 0;

		/// <summary>
		/// Belongs to the most recent score load. Each new load cancels it and replaces it.
		/// LoadScores never reads the token, so the cancel only stops a Task.Run that has not
		/// started yet. A stale result is dropped by the map check in LoadScores' final Schedule
		/// instead.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		public Box DiffRatingBar { get; private set; }
		public Box SensivityBar { get; private set; }
		public Box HealthBar { get; private set; }
		public Box SpeedBar { get; private set; }

		public SpriteText DiffRating { get; private set; }

		public ClickableText LocalScoresButton { get; private set; }
		public ClickableText OnlineScoresButton { get; private set; }

		[Resolved]
		protected GameBase GameBase { get; private set; }

		[Resolved]
		protected OnlineClient OnlineClient { get; private set; }

		[Resolved]
		protected OverlayManager Overlays { get; private set; }

		[Resolved]
		protected AudioManager AudioManager { get; private set; }

		[Resolved]
		protected MapManager MapManager { get; private set; }

		[Resolved]
		protected IPlatformProvider PlatformProvider { get; private set; }

		[Resolved]
		protected BackgroundManager Background { get; private set; }

		[Resolved]
		protected GameConfigManager GameConfigManager { get; private set; }

		[Resolved]
		protected ScoreManager ScoreManager { get; private set; }


		protected Container LowerBar { get; set; }
		protected Sprite BackgroundTab { get; set; }
		protected Sprite Thumbnail { get; set; }
		protected SpriteText Artist { get; set; }
		protected SpriteText Name { get; set; }
		protected Key? Occupied { get; set; }

		protected Sample MusicChange { get; set; }
		protected ScrollableSection<Container> DiffsArea { get; set; }
		protected SongsArea SongsArea { get; set; }

		protected bool IsReady { get; set; }
		protected bool IsLower { get; set; }
		protected TextureStore Textures { get; set; }
		protected Container ThumbCont { get; set; }
		protected Container DataContainer { get; set; }
		protected SpriteText BigName { get; set; }
		protected SpriteText BigArtist { get; set; }

		public SpriteText Speed { get; set; }
		public SpriteText Health { get; set; }
		public SpriteText Sensivity { get; set; }
		public SpriteText Rating { get; set; }
		public SpriteText DiffName { get; set; }
		public SpriteText DiffNameOverlay { get; set; }
		public SpriteText DiffLength { get; set; }
		public SpriteText ObjectCount { get; set; }
		public SpriteText SongBPM { get; set; }
		public ScrollableSection ScoreSection { get; set; }
		public Container NoScoreCont { get; set; }
		public Container NotOnlineCont { get; set; }
		public Container NeedUpdateCont { get; set; }
		protected NorlaRixTextBox SearchBar { get; set; }

		protected Container LowerMenu { get; set; }
		protected Container UpperMenu { get; set; }
		/// <summary>
		/// Index of the selected entry in SongsArea, not of the set inside MapManager.
		/// </summary>
		protected int SetIndex => SongsArea.SelectedIndex;
		/// <summary>
		/// Position of the current difficulty in its set's stored order. This can differ from the
		/// rating order that LoadDiffs uses for the buttons.
		/// </summary>
		protected int DiffIndex => MapManager.CurrentSet.Beatmaps.IndexOf(MapManager.CurrentDiff);

		protected MenuButton PlayButton { get; set; }
		protected ModsMenuButton ModsButton { get; set; }
		private Container _modMenu;
		public PlaylistExplorer PlaylistExplorer { get; set; }
		/// <summary>
		/// When set before this screen resumes, OnResuming clears it and pushes a new Player right
		/// away, skipping the usual fade-in.
		/// </summary>
		public bool LevelRestarting { get; set; }


		/// <summary>
		/// Back handles one step per press: it closes the mod menu if any of it is visible,
		/// otherwise it returns from the lower view to the upper one, and only from the upper view
		/// does it exit the screen.
		/// </summary>
		private void BackOnclick() {
			if (_modMenu.Alpha > 0) {
				_modMenu.Hide();
				return;
			}

			if (IsLower) GoToUpper();
			else this.Exit();
		}

		/// <summary>
		/// Toggles by alpha. A menu still fading in, with alpha below 1, is shown again rather than
		/// hidden.
		/// </summary>
		private void ShowMods() {
			if (_modMenu.Alpha < 1)
				_modMenu.Show();
			else _modMenu.Hide();
		}

		private SpriteText _songMapper;

		/// <summary>
		/// Time of the last accepted SetMapset call, used to drop calls that come too close
		/// together.
		/// </summary>
		private long _lastChanged;

		/// <summary>
		/// Button inside NeedUpdateCont. UpdateCurrentMap hides it while an update runs, and an
		/// online score load shows it again.
		/// </summary>
		private UISmallButton _ddUpdateButton;

		/// <summary>
		/// Runs Load as a long-running task and blocks the dependency loader until it finishes.
		/// Every drawable property is therefore assigned before the screen enters.
		/// </summary>
		[BackgroundDependencyLoader]
		private void PreLoad(TextureStore textures, osu.Framework.Audio.AudioManager audio) {
			TaskUtils.LongRun(() => Load(textures, audio)).WaitSafely();
		}

		/// <summary>
		/// Recolours the two source buttons, stores the source, then starts a fresh score load.
		/// </summary>
		protected void SetScoreSource(Sources source) {
			switch (source) {
				case Sources.Local:
					LocalScoresButton.Colour = ColourScheme;
					LocalScoresButton.OriginColour = ColourScheme;
					OnlineScoresButton.Colour = Colour4.White;
					OnlineScoresButton.OriginColour = Colour4.White;
					_scoreSources = source;
					break;
				case Sources.Online:
					// Online scores need a live connection. Without one, the user gets a message
					// and the source falls back to Local. That recursive call already starts its
					// own load, so the return here keeps a second load from starting.
					if (!OnlineClient.ClientLiveConnected) {
						Overlays.ShowMessage(Strings.Screens.SongSelectionStrings.NeedLoginToSeeScores, Colour4.Red, 3000, null, NotificationSource.Network, false);
						SetScoreSource(Sources.Local);
						return;
					}
					_scoreSources = source;
					LocalScoresButton.Colour = Colour4.White;
					LocalScoresButton.OriginColour = Colour4.White;
					OnlineScoresButton.Colour = ColourScheme;
					OnlineScoresButton.OriginColour = ColourScheme;
					break;
			}
			// Cancels any pending load before starting a new one, so that rapid clicks queue at
			// most one load that has not yet started.
			_cancellationTokenSource?.Cancel();
			System.Threading.Tasks.Task.Run(async () => await LoadScores(), (_cancellationTokenSource = new CancellationTokenSource()).Token);
		}

		/// <summary>
		/// Builds the full layout from the current set and difficulty. MapManager.CurrentSet and
		/// CurrentDiff must therefore be non-null when the screen loads. The build happens on a
		/// background task, and only the final InternalChildren assignment is scheduled onto the
		/// update thread.
		/// </summary>
		protected virtual void Load(TextureStore textures, osu.Framework.Audio.AudioManager audio) {
			Textures = textures;
			MusicChange = audio.Samples.Get("song-change.wav");

			LowerBar = new Container {
				RelativeSizeAxes = Axes.X,
				Size = new(1, 100),
				Anchor = Anchor.BottomCentre,
				Origin = Anchor.BottomCentre,
				Children = [
					new Box {
						RelativeSizeAxes = Axes.Both,
						Colour = GameColors.Foreground1,
						Depth = 1
					},
					new MenuButton(Strings.System.GlobalStrings.Back, new(50, 100), new(300, 100), ColourScheme, BackOnclick, Anchor.BottomLeft, Anchor.BottomLeft) {
						Depth = 0,
					},
					ModsButton = new ModsMenuButton(ShowMods, GameColors.Secondary) {
						Position = new(249, 0f),
						Height = 100,
						Anchor = Anchor.BottomLeft,
						Origin = Anchor.BottomLeft,
						Depth = 0
					},
					PlayButton = new MenuButton(Strings.System.GlobalStrings.Play, new(200, 100), new(300, 100), ColourScheme,
						() => this.Push(new Player(Auto, false)), Anchor.BottomRight, Anchor.BottomRight) {
						Depth = 0,
						Alpha = 0
					}
				],
				Depth = -1.1f
			};
			// The mod menu is a child of the lower bar and hangs above it (top-centre anchor,
			// bottom-centre origin). It moves together with the bar when the bar slides.
			_modMenu = new ModMenu()
			{
				Depth = -1.1f,
				Anchor = Anchor.TopCentre,
				Origin = Anchor.BottomCentre
			};
			LowerBar.Add(_modMenu);

			// Y is relative to the screen height, so Y = 1 puts the lower view one full screen
			// below the visible area. GoToLower and GoToUpper swap the two views by animating this
			// value between 0 and 1.
			LowerMenu = new Container {
				RelativeSizeAxes = Axes.Both,
				RelativePositionAxes = Axes.Both,
				Y = 1,
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Depth = -1
			};

			UpperMenu = new Container {
				RelativeSizeAxes = Axes.Both,
				RelativePositionAxes = Axes.Both,
				Y = 0,
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Depth = -1
			};

			BigArtist = new SpriteText {
				Text = MapManager.CurrentSet.Artist,
				Font = new("TimeBurner", 120),
				Anchor = Anchor.TopCentre,
				Origin = Anchor.TopCentre,
				Y = 210,
				Depth = 0
			};
			var bigArtistShade = new Box {
				Colour = Colour4.Black.Opacity(.7f),
				Anchor = Anchor.TopCentre,
				Origin = Anchor.TopCentre,
				Y = 200,
				RelativeSizeAxes = Axes.X,
				Height = 140,
				Depth = 1
			};
			BigName = new SpriteText {
				Text = MapManager.CurrentSet.Title,
				Font = new("TimeBurner", 120),
				Anchor = Anchor.BottomCentre,
				Origin = Anchor.BottomCentre,
				Y = -220,
				Depth = 0
			};
			var bigNameShade = new Box {
				Colour = Colour4.Black.Opacity(.7f),
				Anchor = Anchor.BottomCentre,
				Origin = Anchor.BottomCentre,
				Y = -210,
				RelativeSizeAxes = Axes.X,
				Height = 140,
				Depth = 1
			};

			var searchContainer = new Container {
				Masking = true,
				CornerRadius = 10f,
				Anchor = Anchor.TopCentre,
				Origin = Anchor.TopCentre,
				Y = 100,
				Size = new Vector2(900, 70),
				Depth = -1,
				EdgeEffect = new() {
					Colour = Colour4.Black.Opacity(.4f),
					Radius = 10,
					Type = EdgeEffectType.Shadow
				}
			};
			searchContainer.Add(new Box {
				RelativeSizeAxes = Axes.Both,
				Depth = 1,
				Colour = Colour4.Black.Opacity(.5f)
			});
			SearchBar = new NorlaRixTextBox {
				RelativeSizeAxes = Axes.X,
				Size = new(0.88f, 50),
				Anchor = Anchor.CentreRight,
				Origin = Anchor.CentreRight,
				X = -20,
				PlaceholderText = Strings.Screens.SongSelectionStrings.Search,
				BackgroundColour = Colour4.Black.Opacity(0f),
				ResetBorderColourOnCommit = false,
				BorderColour = Colour4.Black.Opacity(0f),
				CommitOnFocusLost = false
			};
			// Every keystroke filters the list at once, because commit-on-focus-loss is off and
			// the filter does not wait for Enter.
			SearchBar.OnTextChanged += () => {
				SongsArea.Search(SearchBar.Text, false);
			};
			searchContainer.Add(SearchBar);
			searchContainer.Add(new SpriteIcon {
				Icon = FontAwesome.Solid.Search,
				Size = new(30),
				X = 30,
				Colour = Colour4.White,
				Origin = Anchor.CentreLeft,
				Anchor = Anchor.CentreLeft
			});

			PlaylistExplorer = new PlaylistExplorer {
				Y = 100,

				Anchor = Anchor.TopCentre,
				Origin = Anchor.TopRight,
				Width = 490,
				X = -460f,
				Depth = -1,
			};
			SongsArea = new SongsArea {
				RelativeSizeAxes = Axes.X,
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Size = new(1, 350),
				Depth = -1,
				Masking = false
			};
			// Choosing a playlist replaces the list's group filter with that playlist's sets.
			PlaylistExplorer.OnPlaylistSelected += (List<BeatmapSet> songs) => {
				SongsArea.GroupFilters = songs;
			};
			// Selecting a list entry goes through SetMapset. Selecting the set that is already
			// current, with moveDown at its default, only moves to the lower view.
			SongsArea.OnSelect += (BeatmapSet s) => {
				SetMapset(s);
			};

			// The frame is rotated 45 degrees into a diamond. This inner container is
			// counter-rotated by -45 so the background texture inside stays upright. Its size of
			// 980 covers the 693 frame's diagonal, so the corners are filled.
			var artContainer = new Container {
				Size = new(980),
				Rotation = -45,
				Origin = Anchor.TopCentre
			};
			var artFrame = new Container {
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.Centre,
				Y = -50,
				Masking = true,
				Rotation = 45,
				Size = new(693),
				Depth = -1,
				EdgeEffect = new() {
					Colour = Colour4.Black.Opacity(.3f),
					Radius = 40,
					Type = EdgeEffectType.Shadow
				}
			};
			artFrame.Add(artContainer);
			artFrame.Add(new Container {
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
				Size = new(613),
				Child = new Box {
					RelativeSizeAxes = Axes.Both,
					Colour = Colour4.Black,
					Alpha = .2f
				},
				BorderColour = Colour4.White,
				Masking = true,
				BorderThickness = 3,
				Depth = 0,
				EdgeEffect = new() {
					Colour = Colour4.Black.Opacity(.5f),
					Radius = 40,
					Type = EdgeEffectType.Shadow
				}
			});
			artContainer.Add(BackgroundTab = new Sprite {
				Texture = Textures.Get(MapManager.CurrentDiff.BackgroundPath),
				Size = new(1),
				RelativeSizeAxes = Axes.Both,
				FillMode = FillMode.Fill,
				Depth = 0
			});
			artContainer.Add(new Box {
				RelativeSizeAxes = Axes.Both,
				Colour = Colour4.Black,
				Alpha = .4f,
				Depth = -0.1f
			});
			// The thumbnail gets the same -45 counter-rotation, so it shows upright inside the
			// rotated frame.
			artFrame.Add(ThumbCont = new Container {
				Depth = -1,
				Rotation = -45,
				Child = Thumbnail = new Sprite {
					Texture = Textures.Get(MapManager.CurrentDiff.ThumbPath),
					Size = new(1),
					RelativeSizeAxes = Axes.Both,
					FillMode = FillMode.Fill,
					Depth = 0
				},
				Masking = true,
				CornerRadius = 20,
				Size = new(275),
				Anchor = Anchor.Centre,
				Origin = Anchor.CentreLeft,
				BorderColour = Colour4.White,
				BorderThickness = 10,
				X = 10,
				Y = -10
			});

			var shadeAlpha = 0.6f;
			// The metadata panel (shear -1, bottom-left origin) and DataContainer (shear 1,
			// top-left origin) both sit at X 490, Y -50. They meet at that line, one above it and
			// one below, as mirrored parallelograms. Text inside each panel carries the opposite
			// shear so it reads upright.
			var metadataContainer = new Container {
				Width = 900,
				X = 490,
				Shear = new(-1, 0f),
				Height = 490,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.BottomLeft,
				Y = -50,
				Child = new Box {
					RelativeSizeAxes = Axes.Both,
					Colour = Colour4.Black,
					Alpha = shadeAlpha
				}
			};
			DataContainer = new Container {
				Width = 600,
				X = 490,
				Shear = new(1, 0f),
				Height = 490,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Y = -50,
				Child = new Box {
					RelativeSizeAxes = Axes.Both,
					Colour = GameColors.Background,
					Depth = 1
				}
			};

			DataContainer.Add(new Box {
				Colour = GameColors.Secondary,
				Size = new(40, 50),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = 40
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Secondary,
				Size = new(560, 2),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = 90,
				Depth = -1
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Secondary,
				Size = new(520, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = 90,
				X = -40,
				Alpha = .3f
			});
			// Every stat bar uses the same mapping: clamp to 0..10, divide by 10, scale to the
			// 520-wide track. The bar's left edge sits at X -560, the left end of that track. A
			// rating of 7.5 gives 390; a rating of 12 clamps to 520, the full width.
			DataContainer.Add(DiffRatingBar = new Box {
				Colour = GameColors.Secondary,
				Size = new(30, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopLeft,
				Y = 90,
				X = -560,
				Width = (float)(Math.Clamp(MapManager.CurrentDiff.DiffRating, 0, 10) / 10) * 520f
			});
			DataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.DifficultyRating,
				Shear = new(-1, 0f),
				Font = new("Varela", 40),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				X = -80,
				Y = 45
			});
			DataContainer.Add(DiffRating = new SpriteText {
				Text = Math.Round(MapManager.CurrentDiff.DiffRating, 2).ToString(GameBase.EffectiveCulture),
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.TopRight,
				Origin = Anchor.BottomLeft,
				Colour = GameColors.SecondarySubtle,
				X = -550,
				Y = 90
			});

			// The three stat rows are spaced 100 apart (Y 140, 240, 340). Each row has its label
			// at rowY + 5 and its bar at rowY + 50.
			float rowY = 140;
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(40, 50),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(560, 2),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				Depth = -1
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(520, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				X = -40,
				Alpha = .3f
			});
			// Speed comes from the TrackSpeed setting, not from the beatmap, so SetDiff never
			// changes it.
			DataContainer.Add(SpeedBar = new Box {
				Colour = GameColors.Primary,
				Size = new(0, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopLeft,
				Y = rowY + 50,
				X = -560,
				Width = Math.Clamp(GameConfigManager.Get<float>(MainSettings.TrackSpeed), 0f, 10f) / 10f * 520f
			});
			DataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Speed,
				Shear = new(-1, 0f),
				Font = new("Varela", 40),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				X = -80,
				Y = rowY + 5
			});
			DataContainer.Add(Speed = new SpriteText {
				Text = Math.Round((double)GameConfigManager.Get<float>(MainSettings.TrackSpeed), 2).ToString(GameBase.EffectiveCulture),
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.TopRight,
				Origin = Anchor.BottomLeft,
				Colour = GameColors.PrimarySubtle,
				X = -550,
				Y = rowY + 50
			});

			rowY += 100;
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(40, 50),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(560, 2),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				Depth = -1
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(520, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				X = -40,
				Alpha = .3f
			});
			DataContainer.Add(HealthBar = new Box {
				Colour = GameColors.Primary,
				Size = new(30, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopLeft,
				Y = rowY + 50,
				X = -560,
				Width = Math.Clamp(MapManager.CurrentDiff.Health, 0f, 10f) / 10f * 520f
			});
			DataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Health,
				Shear = new(-1, 0f),
				Font = new("Varela", 40),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				X = -80,
				Y = rowY + 5
			});
			DataContainer.Add(Health = new SpriteText {
				Text = Math.Round((double)MapManager.CurrentDiff.Health, 2).ToString(GameBase.EffectiveCulture),
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.TopRight,
				Origin = Anchor.BottomLeft,
				Colour = GameColors.PrimarySubtle,
				X = -550,
				Y = rowY + 50
			});

			rowY += 100;
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(40, 50),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(560, 2),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				Depth = -1
			});
			DataContainer.Add(new Box {
				Colour = GameColors.Primary,
				Size = new(520, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				Y = rowY + 50,
				X = -40,
				Alpha = .3f
			});
			DataContainer.Add(SensivityBar = new Box {
				Colour = GameColors.Primary,
				Size = new(30, 20),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopLeft,
				Y = rowY + 50,
				X = -560,
				Width = Math.Clamp(MapManager.CurrentDiff.Sensitivity, 0f, 10f) / 10f * 520f
			});
			DataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Sensivity,
				Shear = new(-1, 0f),
				Font = new("Varela", 40),
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				X = -80,
				Y = rowY + 5
			});
			DataContainer.Add(Sensivity = new SpriteText {
				Text = Math.Round((double)MapManager.CurrentDiff.Sensitivity, 2).ToString(GameBase.EffectiveCulture),
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.TopRight,
				Origin = Anchor.BottomLeft,
				Colour = GameColors.PrimarySubtle,
				X = -550,
				Y = rowY + 50
			});

			DataContainer.Add(new SpriteIcon {
				Icon = FontAwesome.Regular.Clock,
				Shear = new(-1, 0f),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 50,
				Y = -20,
				Size = new(30),
				Colour = GameColors.Secondary
			});
			DataContainer.Add(DiffLength = new SpriteText {
				Text = "-",
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 90,
				Y = -20
			});
			// Fills in DiffLength right away, replacing the "-" placeholder. This must come after
			// DiffLength is assigned.
			SetSongLength(MapManager.CurrentDiff);
			DataContainer.Add(new SpriteIcon {
				Icon = FontAwesome.Regular.Circle,
				Shear = new(-1, 0f),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 200,
				Y = -20,
				Size = new(30),
				Colour = GameColors.Secondary
			});
			// Count() here is the LINQ extension. SetDiff later uses the Count property of the
			// same collection.
			DataContainer.Add(ObjectCount = new SpriteText {
				Text = MapManager.CurrentDiff.HitObjects.Count().ToString(),
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 240,
				Y = -20
			});
			DataContainer.Add(new SpriteIcon {
				Icon = FontAwesome.Solid.Music,
				Shear = new(-1, 0f),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 350,
				Y = -20,
				Size = new(30),
				Colour = GameColors.Secondary
			});
			DataContainer.Add(SongBPM = new SpriteText {
				Text = AudioManager.FormatBpm() + " bpm",
				Shear = new(-1, 0f),
				Font = new("Varela", 30),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				X = 390,
				Y = -20
			});

			metadataContainer.Add(new Box {
				Size = new(300, 80),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -50,
				Colour = ColourScheme
			});
			metadataContainer.Add(new Box {
				Size = new(800, 2),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -50,
				Colour = ColourScheme
			});
			metadataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Mapper,
				Colour = Colour4.Black,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomRight,
				Font = new("Varela", 60),
				X = 230,
				Shear = new(1, 0f),
				Y = -60
			});
			metadataContainer.Add(_songMapper = new SpriteText {
				Text = MapManager.CurrentSet.Creator,
				Colour = Colour4.White,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Font = new("Varela", 60),
				X = 310,
				Shear = new(1, 0f),
				Y = -50
			});
			metadataContainer.Add(new Box {
				Size = new(300, 80),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -180,
				Colour = ColourScheme
			});
			metadataContainer.Add(new Box {
				Size = new(800, 2),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -180,
				Colour = ColourScheme
			});
			metadataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Artist,
				Colour = Colour4.Black,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomRight,
				Font = new("Varela", 60),
				X = 230,
				Shear = new(1, 0f),
				Y = -190
			});
			metadataContainer.Add(Artist = new SpriteText {
				Text = MapManager.CurrentSet.Artist,
				Colour = Colour4.White,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Font = new("Varela", 60),
				X = 310,
				Shear = new(1, 0f),
				Y = -180
			});
			metadataContainer.Add(new Box {
				Size = new(300, 80),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -310,
				Colour = ColourScheme
			});
			metadataContainer.Add(new Box {
				Size = new(800, 2),
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Y = -310,
				Colour = ColourScheme
			});
			metadataContainer.Add(new SpriteText {
				Text = Strings.System.GlobalStrings.Title,
				Colour = Colour4.Black,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomRight,
				Font = new("Varela", 60),
				X = 230,
				Shear = new(1, 0f),
				Y = -320
			});
			metadataContainer.Add(Name = new SpriteText {
				Text = MapManager.CurrentSet.Title,
				Colour = Colour4.White,
				Anchor = Anchor.BottomLeft,
				Origin = Anchor.BottomLeft,
				Font = new("Varela", 60),
				X = 310,
				Shear = new(1, 0f),
				Y = -320
			});

			// Column of difficulty buttons that LoadDiffs fills.
			DiffsArea = new(Direction.Vertical) {
				Width = 530,
				X = 1390,
				Shear = new(-1, 0f),
				Height = 420,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.BottomLeft,
				Y = -50,
			};

			// Score list. It shares its position and size (830x420 at X 1090, Y -50) with the
			// three status overlays below, so an overlay covers the list exactly.
			ScoreSection = new ScrollableSection(Direction.Vertical) {
				Width = 830,
				X = 1090,
				Shear = new(1, 0f),
				Height = 420,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Y = -50
			};
			var webshade = new Box {
				Width = 830,
				Height = 70,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				X = 670,
				Colour = Colour4.Black,
				Alpha = shadeAlpha,
				Y = 370,
				Shear = new(1f, 0f)
			};

			var divider = new SmoothPath {
				PathRadius = 5,
				Vertices = [
					new Vector2(0, 490),
					new Vector2(490f, 0f),
					new Vector2(1390, 0f),
				],
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Depth = -1,
				Y = -55,
				X = -5,
			};

			// The dark quadrilaterals and the box at X 1920 all share shadeAlpha with the metadata
			// panel, so the shaded areas match in darkness.
			var shade = new QuadrilaterSprite(
					new(
						default,
						new(1, 0f),
						new(1, 1),
						new(1))) {
				Size = new(490),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.BottomRight,
				Y = -50,
				X = 1920,
				Colour = Colour4.Black,
				Alpha = shadeAlpha
			};
			var shadeRight = new QuadrilaterSprite(
					new(
						default,
						new(1, 0f),
						new(1, 1),
						new(1))) {
				Size = new(490),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.BottomRight,
				Y = -50,
				X = 1920,
				Rotation = -90,
				Colour = Colour4.Black,
				Alpha = shadeAlpha
			};
			var shade2 = new Box {
				Size = new(1, 980),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.CentreLeft,
				RelativeSizeAxes = Axes.X,
				X = 1920,
				Y = -50,
				Colour = Colour4.Black,
				Alpha = shadeAlpha
			};

			LocalScoresButton = new ClickableText {
				Text = Strings.Screens.SongSelectionStrings.LocalScores,
				Font = new("Varela", 40),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.Centre,
				Y = 405,
				X = 877.5f,
				HoverColour = ColourScheme.Lighten(.5f),
				OnClickEvents = () => SetScoreSource(Sources.Local)
			};
			OnlineScoresButton = new ClickableText {
				Text = Strings.Screens.SongSelectionStrings.OnlineScores,
				Font = new("Varela", 40),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.Centre,
				Y = 405,
				X = 1292.5f,
				OriginColour = ColourScheme,
				Colour = ColourScheme,
				HoverColour = ColourScheme.Lighten(.5f),
				OnClickEvents = () => SetScoreSource(Sources.Online)
			};
			// Status overlays start at alpha 0 and are faded in by LoadScores. AlwaysPresent keeps
			// them in the draw hierarchy while invisible. Their text and icons carry shear -1 to
			// cancel the container's shear of 1.
			NoScoreCont = new Container {
				Size = new(830, 420),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Y = -50,
				X = 1090,
				Alpha = 0,
				AlwaysPresent = true,
				Masking = true,
				Shear = new(1f, 0f),
				Colour = new Color4(255, 177, 82, 255),
				Children = [
					new SpriteText {
						Shear = new(-1f, 0f),
						Text = Strings.Screens.SongSelectionStrings.NoScores,
						Anchor = Anchor.Centre,
						Origin = Anchor.BottomCentre,
						Font = new("Varela", 20),
					},
					new SpriteIcon {
						Shear = new(-1f, 0f),
						Icon = FontAwesome.Solid.ExclamationTriangle,
						Size = new(50),
						Anchor = Anchor.Centre,
						Origin = Anchor.TopCentre,
					},
					new Box {
						RelativeSizeAxes = Axes.Both,
						Colour = Colour4.Black,
						Alpha = .6f,
						Depth = 1
					},
				]
			};
			NotOnlineCont = new Container {
				Size = new(830, 420),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Y = -50,
				X = 1090,
				Masking = true,
				AlwaysPresent = true,
				Shear = new(1f, 0f),
				Alpha=0,
				Colour = GameColors.Tertiary,
				Children = [
					new SpriteText {
						Shear = new(-1f, 0f),
						Text = Strings.Screens.SongSelectionStrings.MapOffline,
						Anchor = Anchor.Centre,
						Origin = Anchor.BottomCentre,
						Font = new("Varela", 20),
					},
					new SpriteIcon {
						Shear = new(-1f, 0f),
						Icon = FontAwesome.Solid.ExclamationTriangle,
						Size = new(50),
						Anchor = Anchor.Centre,
						Origin = Anchor.TopCentre
					},

					new Box {
						RelativeSizeAxes = Axes.Both,
						Colour = Colour4.Black,
						Alpha = .6f,
						Depth = 1
					},
				]
			};
			// Starts a map update from inside the "needs update" overlay.
			_ddUpdateButton =
					new UISmallButton(Strings.Screens.SongSelectionStrings.UpdateMap, new(0, 35), new Vector2(300, 50), Colour4.White, UpdateCurrentMap, Anchor.Centre, Anchor.TopCentre) {
						Shear = new(-1f, 0f),
					};
			// Depth -1 draws this overlay in front of the other two when more than one is visible.
			NeedUpdateCont = new Container {
				Size = new(830, 420),
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.TopLeft,
				Y = -50,
				X = 1090,
				Alpha = 0,
				Depth = -1,
				Masking = true,
				Shear = new(1f, 0f),
				Colour = new Color4(255, 102, 102, 255),
				Children = [
					new SpriteText {
						Shear = new(-1f, 0f),
						Text = Strings.Screens.SongSelectionStrings.MapNeedUpdate,
						Anchor = Anchor.Centre,
						Origin = Anchor.BottomCentre,
						Font = new("Varela", 20),
						Y = -20,
					},
					new SpriteIcon {
						Shear = new(-1f, 0f),
						Icon = FontAwesome.Solid.ExclamationTriangle,
						Size = new(50),
						Anchor = Anchor.Centre,
						Origin = Anchor.TopCentre,
						Y = -20,
					},

					new Box {
						RelativeSizeAxes = Axes.Both,
						Colour = Colour4.Black,
						Alpha = .6f,
						Depth = 1
					},
					_ddUpdateButton
				]
			};

			// The order of this list sets sibling order only. Draw order comes from each child's
			// Depth.
			LowerMenu.Children = [artFrame, metadataContainer, DataContainer, divider, shade, shadeRight, DiffsArea, ScoreSection, webshade, OnlineScoresButton, LocalScoresButton, shade2, NoScoreCont, NotOnlineCont, NeedUpdateCont];

			UpperMenu.Children = [
				SongsArea,
				searchContainer,
				BigName,
				bigNameShade,
				BigArtist,
				bigArtistShade,
				PlaylistExplorer,
				new UISmallButton(Strings.Screens.SongSelectionStrings.SelectDifficulty, new(0, -130f), new Vector2(400, 60), ColourScheme, GoToLower, Anchor.BottomCentre, Anchor.BottomCentre)
			];

			// Children of a loaded screen must be set on the update thread, so this assignment is
			// scheduled instead of made on the background load task.
			Schedule(() => {
				InternalChildren = [
					LowerBar,
					LowerMenu,
					UpperMenu
				];
			});
			// forceReload makes the first call do a full refresh even though the set is already
			// current. moveDown false keeps the screen in the upper view.
			SetMapset(MapManager.CurrentSet, false, true);
		}

		/// <summary>
		/// Rebuilds the difficulty buttons for a set. The old buttons fade out over 300 ms, then
		/// get marked to expire. In osu.Framework, Expire ends a drawable's lifetime when its
		/// latest transform finishes, so each old button is removed once its fade is done.
		/// </summary>
		protected virtual void LoadDiffs(BeatmapSet song) {
			DiffsArea.Children.ForEach(s => {
				s.FadeOut(300);
			});
			DiffsArea.Children.ForEach(s => {
				s.Expire();
			});
			int i = 0;

			// Computes a rating for any difficulty still at 0 and stores it on the beatmap. Each
			// difficulty is computed at most once, and the sort below sees real values.
			foreach (Beatmap diff in song.Beatmaps) {
				if (diff.DiffRating==0) {
					var calculator = new DifficultyCalculator();
					DifficultyCalculatorResult result = calculator.CalculateDifficulty(diff);
					diff.DiffRating = result.Difficulty;
				}
			}
			// Buttons are listed by rising rating. Each sits 90 below the previous one, starting
			// at 20, so the third button (i = 2) is at Y 200.
			foreach (Beatmap dif in song.Beatmaps.OrderBy(s => s.DiffRating)) {
				// While the current difficulty is from another set, the current entry is selected,
				// so this set gets a current difficulty before its buttons exist. The check runs
				// again for every entry.
				if (MapManager.CurrentDiff.Set != song)
					SetDiff(dif);
				DifficultyButton but = new(dif, () => {
					SetDiff(dif);
				}) {
					Y = 20 + i * 90,
					X = 15
				};
				DiffsArea.Add(but);
				i++;

				// Each button fades in once it has finished loading, not when it is added.
				but.OnLoadComplete += (Drawable a) => {
					but.FadeInFromZero(300);
				};
			}
		}

		/// <summary>
		/// Hides the update button, then starts the update without awaiting it, so the click
		/// handler returns at once.
		/// </summary>
		protected void UpdateCurrentMap() {
			Schedule(() => {
				_ddUpdateButton.FadeOut(100);
			});
			UpdateMapTask();
		}

		/// <summary>
		/// Scheduled so the list refresh always runs on the update thread, whatever thread calls
		/// this.
		/// </summary>
		public void ReloadSongs() {
			Schedule(SongsArea.Invalidate);
		}

		/// <summary>
		/// Makes the beatmap current and animates every difficulty-based stat to its values over
		/// 300 ms. Speed is left out, since it comes from settings. Each call also restarts the
		/// score load, so clicking the same difficulty again refetches its scores.
		/// </summary>
		public void SetDiff(Beatmap beatmap) {
			if (MapManager.CurrentDiff != beatmap)
				MapManager.CurrentDiff = beatmap;
			Health.Text = Math.Round(beatmap.Health, 2).ToString(GameBase.EffectiveCulture);
			HealthBar.ResizeWidthTo(Math.Clamp(beatmap.Health, 0, 10) / 10f * 520f, 300, Easing.Out);
			Sensivity.Text = Math.Round(beatmap.Sensitivity, 2).ToString(GameBase.EffectiveCulture);
			SensivityBar.ResizeWidthTo(Math.Clamp(beatmap.Sensitivity, 0, 10) / 10f * 520f, 300, Easing.Out);

			DiffRating.Text = Math.Round(beatmap.DiffRating, 2).ToString(GameBase.EffectiveCulture);
			DiffRatingBar.ResizeWidthTo((float)(Math.Clamp(beatmap.DiffRating, 0, 10) / 10f * 520), 300, Easing.Out);

			SetSongLength(beatmap);
			ObjectCount.Text = beatmap.HitObjects.Count.ToString(GameBase.EffectiveCulture);
			// The BPM comes from AudioManager.FormatBpm(), which takes no beatmap argument.
			SongBPM.Text = LocalisableString.Interpolate($"{AudioManager.FormatBpm()}{Strings.System.GlobalStrings.Bpm}");

			_cancellationTokenSource?.Cancel();
			System.Threading.Tasks.Task.Run(async () => await LoadScores(), (_cancellationTokenSource = new CancellationTokenSource()).Token);

		}

		protected override void Update() {
			base.Update();
		}

		/// <summary>
		/// The lower bar starts 150 below its place and slides up over 300 ms. IsReady turns true
		/// only once that slide has finished.
		/// </summary>
		public override void OnEntering(ScreenTransitionEvent last) {
			LowerBar.Position = new(0, 150);
			LowerBar.MoveTo(Vector2.Zero, 300, Easing.Out);
			Scheduler.AddDelayed(() => {
				IsReady = true;
			}, 300);
			base.OnEntering(last);
		}

		/// <summary>
		/// The lower bar slides away, the screen fades, and the module overlay hides while another
		/// screen is on top.
		/// </summary>
		public override void OnSuspending(ScreenTransitionEvent next) {
			LowerBar.MoveTo(new(0, 150), 300, Easing.Out);
			this.FadeOut(300);
			Modules.Hide();
		}

		/// <summary>
		/// Restores the background dim (and blur, when shaders are on), the bar and the modules. It
		/// then reloads the list and reapplies the current set. With LevelRestarting set, all of
		/// this is skipped and a new Player is pushed at once.
		/// </summary>
		public override void OnResuming(ScreenTransitionEvent last) {
			GameBase.Title = string.Empty;
			Occupied = Key.Escape;
			if (LevelRestarting) {
				LevelRestarting = false;
				this.Push(new Player(Auto, false));
				return;
			}
			this.FadeIn(300);
			Background.ClearTransforms();

			Schedule(() => {
				Background.FadeTo(.7f, 300);
			});
			if (GameConfigManager.Get<bool>(MainSettings.Shaders))
				Schedule(() => {
					Background.BlurTo(Vector2.One * 20, 500);
				});
			LowerBar.MoveTo(new(0, 0), 300, Easing.Out);
			Modules.Show();
			ReloadSongs();
			// The reload is scheduled after ReloadSongs so the list is rebuilt before the current
			// set is reapplied; reapplying it loads the scores.
			Schedule(() => {
				SetMapset(MapManager.CurrentSet, true, true);
			});
		}

		/// <summary>
		/// Guarded by IsLower, so repeated calls do nothing. The upper view moves one screen up
		/// while the lower view rises into place over 500 ms, and the play button fades in.
		/// </summary>
		public void GoToLower() {
			if (IsLower)
				return;
			IsLower = true;
			UpperMenu.MoveToY(-1, 500, Easing.OutCubic);
			LowerMenu.MoveToY(0, 500, Easing.OutCubic);
			PlayButton.FadeIn(400);
		}

		/// <summary>
		/// Mirror of GoToLower. The play button fades out, so play is offered only in the lower
		/// view.
		/// </summary>
		public void GoToUpper() {
			if (!IsLower)
				return;
			IsLower = false;
			UpperMenu.MoveToY(0, 500, Easing.OutCubic);
			LowerMenu.MoveToY(1, 500, Easing.OutCubic);
			PlayButton.FadeOut(400);
		}

		/// <summary>
		/// Applies a beatmap set. Calling it with the already-current set and no forceReload only
		/// moves down, if asked. Otherwise it restarts the music and swaps the background and art.
		/// It sets the text, reports when the current set needs an update, then on the next update
		/// rebuilds the difficulty buttons and picks a difficulty.
		/// </summary>
		public void SetMapset(BeatmapSet song, bool moveDown = true, bool forceReload = false) {
			// Drops calls that arrive within five frame times of the last accepted one. With a
			// frame time of 16, a second call 50 later is dropped (50 < 80), while one 90 later
			// goes through.
			if (GameBase.UtcTime - _lastChanged < GameBase.FrameTime * 5)
				return;
			else
				_lastChanged = GameBase.UtcTime;
			if (song == MapManager.CurrentSet && !forceReload) {
				if (moveDown)
					GoToLower();
				return;
			}
			AudioManager.Stop();
			MusicChange?.Play();
			AudioManager.StartSong(song, false, true);

			// The screen background uses the set's first difficulty, while the tab and thumbnail
			// below use the current difficulty when it belongs to this set, else the first one.
			Background.SwitchBackground(song.Beatmaps[0].BackgroundPath, 300);
			var artDiff = MapManager.CurrentDiff.Set == song ? MapManager.CurrentDiff : song.Beatmaps[0];
			// Both textures load on long-running tasks. Only their assignment and fade are
			// scheduled back. A missing background texture falls back to background.png, and a
			// missing thumbnail to default.png.
			TaskUtils.LongRun(() => {
				var tex = Textures.Get(artDiff.BackgroundPath);
				if (tex == null)
					tex = Textures.Get("background.png");

				Schedule(() => {
					BackgroundTab.Texture = tex;
					BackgroundTab.FadeInFromZero(300);
				});
			});
			TaskUtils.LongRun(() => {
				var thumbnail = Textures.Get(artDiff.ThumbPath) ?? Textures.Get("default.png");

				Schedule(() => {
					Thumbnail.Texture = thumbnail;
					Thumbnail.FadeInFromZero(300);
				});
			});
			BigArtist.Text = song.Artist;
			BigName.Text = song.Title;
			Artist.Text = song.Artist;
			Name.Text = song.Title;
			_songMapper.Text = song.Creator;

			// Fonts go back to full size here, so the scheduled shrink below measures each new
			// text at size 60.
			Artist.Font = new("Varela", 60);
			Name.Font = new("Varela", 60);
			_songMapper.Font = new("Varela", 60);
			// Checks MapManager.CurrentSet, which need not be the song just passed in. When the
			// result is NeedsUpdate, a notification is shown, and clicking it starts
			// UpdateMapTask.
			MapManager.VerifySetIntegrity(MapManager.CurrentSet).ContinueWith(t => {
				if (t.Result == MapStatus.NeedsUpdate) {
					Overlays.ShowMessage(Strings.System.MapManagerStrings.ClickToUpdate, Colour4.Orange, 5000,
						() => {
							System.Threading.Tasks.Task.Run(UpdateMapTask);
						}, NotificationSource.System);
				}
			});
			// Shrinks each text to fit 500 wide: a text 750 wide at size 60 gets size 60 × 500 /
			// 750 = 40. Texts narrower than 500 stay at 60, and a width of 0 gives infinity, which
			// Min also caps at 60.
			Schedule(() => {
				Artist.Font = new("Varela", Math.Min(60, 60 * (500 / Artist.Width)));
				Name.Font = new("Varela", Math.Min(60, 60 * (500 / Name.Width)));
				_songMapper.Font = new("Varela", Math.Min(60, 60 * (500 / _songMapper.Width)));
				LoadDiffs(song);
				// Unless this is a forced reload of the current set, the first difficulty in
				// stored order is selected. That is not necessarily the lowest-rated one.
				if (!forceReload || song != MapManager.CurrentSet) {
					SetDiff(song.Beatmaps[0]);
					return;
				}
				// A forced reload of the current set keeps the current difficulty when it belongs
				// to this set, so a resume or map update does not reset the choice.
				if (song == MapManager.CurrentDiff.Set)
					SetDiff(MapManager.CurrentDiff);
			});
		}

		/// <summary>
		/// Registers a task entry in the notification centre, so it can show the update, then
		/// awaits the update. It ends by reapplying the current set with forceReload, so the
		/// difficulties, art and scores reflect the updated files.
		/// </summary>
		private async System.Threading.Tasks.Task UpdateMapTask() {
			var dt = new NorlaRixTask($"{MapManager.CurrentSet} - {MapManager.CurrentSet.Title} ({MapManager.CurrentSet.Artist})", GameColors.Secondary, NotificationSource.Server);
			Modules.NotifCenter.StoreTask(dt);
			await MapManager.UpdateSet(MapManager.CurrentSet, dt);
			Schedule(() => {
				SetMapset(MapManager.CurrentSet, true, true);
			});
		}

		/// <summary>
		/// Length runs to the end of the last-finishing object, the largest StartTime + Length in
		/// milliseconds. A map with no objects shows 00:00.
		/// </summary>
		private void SetSongLength(Beatmap song) {
			if (song.HitObjects.Count == 0) {
				DiffLength.Text = "00:00";
				return;
			}

			var lastObjectTime = TimeSpan.FromMilliseconds(song.HitObjects.Max(s => s.StartTime + s.Length));

			// Shows only the minutes and seconds components: 125400 ms shows as 02:05. Minutes is
			// TimeSpan's component below hours, so a length of 3,700,000 ms (1 h 1 min 40 s) shows
			// as 01:40.
			DiffLength.Text = String.Format("{0:D2}:{1:D2}", lastObjectTime.Minutes, lastObjectTime.Seconds);
		}

		/// <summary>
		/// Loads scores for the current difficulty into ScoreSection. The default of -5 means "use
		/// the current difficulty". Any other ID that no longer matches the current difficulty
		/// makes the call do nothing. The code runs off the update thread, so every drawable change
		/// goes through Schedule.
		/// </summary>
		public virtual async System.Threading.Tasks.Task LoadScores(long beatmapID = -5) {
			// Screens of type EditorSelection show no scores.
			if (this is EditorSelection)
				return;
			if (beatmapID == -5)
				beatmapID = MapManager.CurrentDiff.BeatmapId;

			if (beatmapID != MapManager.CurrentDiff.BeatmapId) {
				return;
			}
			// Clearing the list and resetting all three overlays is queued first. It runs before
			// any overlay fade-in scheduled later in this call.
			Schedule(() => {
				ScoreSection.Clear();
				NoScoreCont.FinishTransforms(false, null);
				NotOnlineCont.FinishTransforms(false, null);
				NeedUpdateCont.FinishTransforms(false, null);

				NoScoreCont.Alpha = 0;
				NotOnlineCont.Alpha = 0;
				NeedUpdateCont.Alpha = 0;
			});

			var map = MapManager.CurrentDiff;
			var scoreIDs = new Dictionary<Score, long>();

			List<Score> scores;
			switch (_scoreSources) {
				case Sources.Local:
					scores = ScoreManager.GetScoresForBeatmap(map);
					break;
				case Sources.Online:
					// A connection lost after the source was chosen switches back to Local. That
					// switch starts its own reload.
					if (!OnlineClient.ClientLiveConnected) {
						Schedule(() => {
							SetScoreSource(Sources.Local);
						});
						return;
					}
					// Shows the update button again in case an earlier UpdateCurrentMap faded it
					// out.
					Schedule(() => {
						_ddUpdateButton.FadeIn(0);
					});
					scores = new List<Score>();
					var status = await MapManager.VerifySetIntegrity(map.Set);

					// Maps with the status DatabaseMap or Cached show the offline overlay, and
					// maps that need an update show the update overlay. Either way, no request is
					// made. Every other status goes on to fetch scores from the server.
					switch (status) {
						case MapStatus.DatabaseMap:
						case MapStatus.Cached:
							Schedule(() => { NotOnlineCont.FadeIn(100); });
							return;
						case MapStatus.NeedsUpdate:
							Schedule(() => {
								NeedUpdateCont.FadeIn(100);
							});
							return;
					}

					// A failed HTTP status shows both the empty-list overlay and an error message.
					// An empty response array shows only the overlay.
					var webRequest = new DeltaWebRequest(HttpMethod.Get, ApiUris.BeatmapScores(map.BeatmapId));
					if (!(await webRequest.AsyncPerform()).IsSuccessStatusCode) {
						Schedule(() => {
							NoScoreCont.FadeIn(100);
						});
						Overlays.ShowMessage(Strings.Screens.SongSelectionStrings.CouldNotFetchScores, Color4.Red, 5000, null, NotificationSource.Network, true);
						return;
					}

					// scoreIDs maps each converted Score object to its server ID. ScoreContainer
					// reads that ID later.
					scoreIDs.Clear();
					var output = await webRequest.GetJson<ScoreResponse[]>(false);
					if (output.Length == 0) {
						Schedule(() => {
							NoScoreCont.FadeIn(100);
						});
						return;
					}

					// Rebuilds each server score as a local Score. Judgement counts are converted,
					// the opportunity accuracy is set to 0, and the hit map, replay and file name
					// are left null, since the response holds no data for them.
					foreach (var onlineScore in output) {
						Dictionary<Judgement, SubJudgement> judgements = new() {
							{ Judgement.Flawless, onlineScore.CountFlawless.ToSubJudgement() },
							{ Judgement.Perfect, onlineScore.CountPerfect.ToSubJudgement() },
							{ Judgement.Great, onlineScore.CountGreat.ToSubJudgement() },
							{ Judgement.Fair, onlineScore.CountFair.ToSubJudgement() },
							{ Judgement.Poor, onlineScore.CountPoor.ToSubJudgement() },
							{ Judgement.Miss, onlineScore.CountMiss.ToSubJudgement() },
						};
						Score onlineScoreConv = new Score(false) {
							Beatmap = map,
							Username = onlineScore.UserName,
							UserID = onlineScore.UserID,
							Accuracy = onlineScore.Accuracy,
							OpportunityAccuracy = 0,
							MaxCombo = onlineScore.MaxCombo,
							Mods = (Mods)onlineScore.Mods,
							Scorepts = onlineScore.ScoreValue,
							FullCombo = onlineScore.FullCombo,
							HitMap = null,
							Judgements = judgements,
							PlayTime = onlineScore.CreatedAt,
							Replay = null,
							Filename = null,
							Completed = ScoreStatus.Completed
						};
						scores.Add(onlineScoreConv);
						scoreIDs[onlineScoreConv] = onlineScore.ID;
					}

					// Stores the checked status on the beatmap. This happens only after a
					// successful, non-empty fetch.
					map.Status = status;
					break;
				default:
					scores = new List<Score>();
					break;
			}
			// Covers an empty local list. It also covers a source value the switch does not
			// handle.
			if (scores.Count == 0) {
				Schedule(() => NoScoreCont.FadeIn(100));
				return;
			}

			var i = 0;
			var scoreContainers = new List<ScoreContainer>();
			foreach (var score in scores) {
				// TryGetValue writes the default of 0 to id on a miss. A local score, which has no
				// entry in scoreIDs, therefore gets ScoreID 0.
				var id = -1L;
				_ = scoreIDs.TryGetValue(score, out id);
				// Ranks follow list order starting at 1. Every entry starts invisible, and the
				// scheduled block below fades each one in.
				var scoreCont = new ScoreContainer(score, i + 1) {
					Alpha = 0,
					ScoreID = id
				};
				scoreContainers.Add(scoreCont);
				i++;
			}
			// The list is replaced in one step, and only while the map is still current, so
			// overlapping loads neither stack entries nor show another map's scores.
			Schedule(() => {
				if (map != MapManager.CurrentDiff)
					return;
				ScoreSection.Clear();
				for (var n = 0; n < scoreContainers.Count; n++) {
					var scoreCont = scoreContainers[n];
					ScoreSection.Add(scoreCont);
					Scheduler.AddDelayed(() => {
						scoreCont.FadeIn(300);
					}, 100 * n);
				}
			});
		}

		/// <summary>
		/// Slides the bar away and returns false, so the exit goes ahead.
		/// </summary>
		public override bool OnExiting(ScreenExitEvent next) {
			LowerBar.MoveTo(new(0, 150), 300, Easing.Out);
			return false;
		}

	}
}
