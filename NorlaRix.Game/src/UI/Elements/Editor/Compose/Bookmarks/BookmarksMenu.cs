/*
 * Draws the editor's bookmark panel. A small tab, when clicked, fades out while the panel fades in
 * and the whole menu slides up by 625; a chevron in the panel reverses this. The panel lists one
 * BookmarkSprite per bookmark in the working beatmap, built by ReloadBookmarks. Each row's delete
 * button removes its value from the beatmap, rebuilds the list and raises TriggerChange. Every
 * frame, Update slides a pointer beside the list to the current audio time, and clicking a row
 * seeks the current track to that bookmark's offset.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Common.Beatmaps.Migrations._1;
using System;
using NorlaRix.Game.Models;
using osu.Framework.Bindables;
using NorlaRix.Game.Utils;
using System.Linq;
using osu.Framework.Graphics.Effects;
using NorlaRix.Game.Localisation.Strings.Screens;
using System.Collections.Generic;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Input.Events;
using osu.Framework.Allocation;
using osu.Framework.Timing;
using NorlaRix.Game.Interfaces;
using osu.Framework.Input;
using osu.Framework.Localisation;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using EditorScreen = NorlaRix.Game.UI.Screens.Editor;

namespace NorlaRix.Game.UI.Elements.Editor.Compose.Bookmarks
{
	public partial class BookmarksMenu : Container
	{
		/// <summary>
		/// Its Bookmarks list is read on every frame and is changed in place when a row is deleted.
		/// </summary>
		private readonly Beatmap _workingBeatmap;
		/// <summary>
		/// Playback time, rounded in Update and compared with bookmark offsets, which the rows
		/// treat as milliseconds.
		/// </summary>
		private readonly BindableDouble _audioTime;

		public BookmarksMenu(Beatmap workingBeatmap, BindableDouble audioTime)
		{
			_workingBeatmap = workingBeatmap;
			_audioTime = audioTime;
		}

		public FlexContainer Button { get; private set; }
		public Container MainContainer { get; private set; }

		public FillFlowContainer MainFlowContainer { get; set; }

		/// <summary>
		/// Raised after a row's delete button has removed a bookmark and the list has been rebuilt.
		/// </summary>
		public event Action TriggerChange;

		private Container _pointer;

		[BackgroundDependencyLoader]
		private void Load()
		{
			// ReloadBookmarks needs MainFlowContainer, which only exists once
			// GenerateMainContainer has run here.
			AddInternal(Button = GenerateButton());
			AddInternal(MainContainer = GenerateMainContainer());
		}

		private Container GenerateMainContainer()
		{
			// Starts at alpha 0 until Show fades it in; Depth 1 keeps the BlockingBox background
			// behind the other children.
			var mainContainer = new Container
			{
				Width = 400,
				Height = 600,
				Masking = true,
				CornerRadius = 10,
				Alpha = 0,
				X = 25,
				EdgeEffect = new()
				{
					Colour = Colour4.Black.Opacity(0.3f),
					Radius = 20,
					Type = EdgeEffectType.Shadow
				},
				Child = new BlockingBox
				{
					RelativeSizeAxes = Axes.Both,
					Colour = GameColors.Background,
					Depth = 1,
				}
			};

			mainContainer.Add(new SpriteIcon
			{
				Icon = FontAwesome.Solid.Book,
				Size = new Vector2(30),
				X = 10,
				Y = 10,
			});

			mainContainer.Add(new SpriteText
			{
				Text = EditorStrings.Bookmarks,
				Font = new FontUsage("Varela", 30),
				X = 50,
				Y = 12.5f,
			});

			mainContainer.Add(new Box
			{
				RelativeSizeAxes = Axes.X,
				Colour = EditorScreen.BookmarksColour,
				Height = 2,
				Y = 50
			});

			// Chevron button in the panel's top-right corner that calls Hide.
			var button = new FlexContainer
			{
				Height = 40,
				Width = 60,
				Masking = true,
				CornerRadius = 10,
				Anchor = Anchor.TopRight,
				Origin = Anchor.TopRight,
				X = -10,
				Y = 5,
			};

			var bgBox = new Box
			{
				RelativeSizeAxes = Axes.Both,
				Alpha = 0.1f,
				Depth = 1
			};

			button.Add(new SpriteIcon()
			{
				Icon = FontAwesome.Solid.ChevronDown,
				Size = new(30),
				Anchor = Anchor.Centre,
				Origin = Anchor.Centre,
			});

			button.Add(bgBox);

			mainContainer.Add(button);

			button.OnHoverEvent += _ =>
			{
				bgBox.FadeTo(0.2f, 100);
			};

			button.OnHoverLostEvent += _ =>
			{
				bgBox.FadeTo(0.1f, 100);
			};

			button.OnClickEvent += _ =>
			{
				Hide();
			};

			// The list area starts just below the 2-pixel divider at Y 50 and fills the remaining
			// 548 of the panel's 600 height.
			var scrollableBg = new ScrollableSection(Direction.Vertical)
			{
				Y = 52,
				RelativeSizeAxes = Axes.X,
				Height = 548,
				Child = MainFlowContainer = new()
				{
					Direction = FillDirection.Vertical,
					AutoSizeAxes = Axes.Y,
					Width = 380,
					Spacing = new Vector2(0, 10),
					Margin = new MarginPadding(10)
				}
			};

			// Pointer: a line fading out to the right with a small triangle at its left end. It
			// sits inside the scroll section so it scrolls with the rows, and Update sets its Y.
			_pointer = new Container
			{
				Height = 10,
				Depth = 1,
				Width = 350,
				Anchor = Anchor.TopLeft,
				Origin = Anchor.CentreLeft,
				Children = [
					new Box
					{
						RelativeSizeAxes = Axes.X,
						Colour = ColourInfo.GradientHorizontal(Colour4.White, Colour4.White.Opacity(0)),
						Anchor = Anchor.CentreLeft,
						Origin = Anchor.CentreLeft,
					},
					new QuadrilaterSprite(new(new(0, 0), new(1, 0.5f), new(0, 1), new(0, 1))) { Size = new(10, 10) }
				],
			};

			scrollableBg.Add(_pointer);

			mainContainer.Add(scrollableBg);

			ReloadBookmarks();

			return mainContainer;
		}

		public void ReloadBookmarks()
		{
			// Rebuilds every row from scratch; with no bookmarks it shows a single warning text
			// instead.
			MainFlowContainer.Clear();

			if (_workingBeatmap.Bookmarks.Count == 0)
			{
				MainFlowContainer.Add(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
				{
					RelativeSizeAxes = Axes.X,
					AutoSizeAxes = Axes.Y,
					Text = EditorStrings.NoBookmarksWarn
				});

				return;
			}

			// Row numbers start at 1, following the order of the beatmap's Bookmarks list.
			var i = 1;
			foreach (var bookmark in _workingBeatmap.Bookmarks)
			{
				// Each row gets its own loosely bound copy of the audio time rather than the
				// shared instance.
				var localisedAudioTime = _audioTime.CreateLooseBound();
				var sprite = new BookmarkSprite(_workingBeatmap, bookmark, i, localisedAudioTime);
				sprite.OnRemove += () =>
				{
					// Removes the bookmark's offset value, then rebuilds so the remaining rows are
					// renumbered, then notifies listeners.
					_workingBeatmap.Bookmarks.Remove(bookmark);

					ReloadBookmarks();
					TriggerChange?.Invoke();
				};

				MainFlowContainer.Add(sprite);
				i++;
			}
		}

		private FlexContainer GenerateButton()
		{
			// Collapsed tab: with a bottom-left origin at Y -25 it sits above the menu's top edge.
			var button = new FlexContainer
			{
				AutoSizeAxes = Axes.X,
				Height = 50,
				Masking = true,
				CornerRadius = 10,
				Anchor = Anchor.TopLeft,
				Origin = Anchor.BottomLeft,
				X = 25,
				Y = -25,
			};

			var container = new FillFlowContainer
			{
				AutoSizeAxes = Axes.X,
				Height = 30,
				Direction = FillDirection.Horizontal,
				Margin = new() { Horizontal = 10, Vertical = 10 },
				Spacing = new(10, 0),
			};

			container.Add(new SpriteIcon
			{
				Size = new Vector2(30),
				Icon = FontAwesome.Solid.Book,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.CentreLeft,
				Colour = EditorScreen.BookmarksColour
			});

			container.Add(new Box
			{
				Size = new(2, 30),
				Origin = Anchor.CentreLeft,
				Anchor = Anchor.CentreLeft,
				Alpha = 0.7f
			});

			container.Add(new SpriteText
			{
				Text = EditorStrings.Bookmarks,
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.CentreLeft,
				Font = new FontUsage("Varela", 30)
			});

			button.Add(container);

			var background = new Box
			{
				Depth = 1,
				RelativeSizeAxes = Axes.Both,
				Colour = GameColors.Background,
			};

			button.Add(background);

			button.OnHoverEvent += _ =>
			{
				background.FadeColour(GameColors.Foreground4, 100);
			};

			button.OnHoverLostEvent += _ =>
			{
				background.FadeColour(GameColors.Background, 100);
			};

			button.OnClickEvent += _ =>
			{
				Show();
			};

			return button;
		}

		/// <summary>
		/// The menu itself keeps its alpha here; only the tab and panel swap visibility while the
		/// menu slides to Y -625, and Hide slides it back to 0.
		/// </summary>
		public override void Show()
		{
			MainContainer.FadeIn(200);
			Button.FadeOut(200);

			this.MoveToY(-625, 200, Easing.Out);
		}

		public override void Hide()
		{
			MainContainer.FadeOut(200);
			Button.FadeIn(200);

			this.MoveToY(0, 200, Easing.Out);
		}

		protected override void Update()
		{
			base.Update();

			// The pointer starts at 5 and moves down 50 per bookmark earlier than the rounded
			// time; an exact hit adds 25 and stops. The loop also stops at the first bookmark not
			// earlier than the time, so the count is right only when the list is ascending.
			// Example: bookmarks 1000, 2000, 3000 and time 2000.4, which rounds to 2000, give 5 +
			// 50 + 25 = 80, while time 2500 gives 5 + 50 + 50 = 105.
			float posY = 5;

			long audioTime = (long)Math.Round(_audioTime.Value);

			foreach (var bookmark in _workingBeatmap.Bookmarks)
			{
				if (bookmark < audioTime)
				{
					posY += 50;
				}
				else if (bookmark == audioTime)
				{
					posY += 25;

					break;
				}
				else
					break;
			}

			// Hidden when there are no rows to point at.
			_pointer.Alpha = _workingBeatmap.Bookmarks.Count > 0 ? 1 : 0;

			// Starts a 100 ms move only while the pointer is away from the target.
			if (_pointer.Y != posY)
				_pointer.MoveToY(posY, 100, Easing.Out);
		}
	}

	public partial class BookmarkSprite : Container, IHasTooltip
	{
		private Box _bg;

		/// <summary>
		/// TargetOffset is the bookmark's time in milliseconds; Index is its 1-based row number.
		/// </summary>
		public BookmarkSprite(Beatmap workingBeatmap, int targetOffset, int index, BindableDouble audioTime)
		{
			WorkingBeatmap = workingBeatmap;
			TargetOffset = targetOffset;
			Index = index;
			AudioTime = audioTime;

			AutoSizeAxes = Axes.Y;
		}

		public Beatmap WorkingBeatmap { get; }
		public int TargetOffset { get; }
		public int Index { get; }
		public BindableDouble AudioTime { get; }

		public LocalisableString? TooltipText { get => EditorStrings.ClickToAccessBookmark; }
		/// <summary>
		/// Rows 1 to 10 get a description built from their index; later rows get one fixed text.
		/// </summary>
		public LocalisableString? TooltipDesc { get => Index <= 10 ? EditorStrings.BookmarksAccess(Index) : EditorStrings.BookmarksNoAccess; }

		public Drawable CustomTooltip { get => null; }

		[Resolved] private GameBase GameBase { get; set; }
		[Resolved] private AudioManager AudioManager { get; set; }

		[BackgroundDependencyLoader]
		private void Load()
		{
			Width = 380;
			Masking = true;
			CornerRadius = 5;

			AddInternal(_bg = new Box
			{
				Colour = GameColors.Foreground2,
				RelativeSizeAxes = Axes.Both,
				Depth = 1,
			});

			// Formats the offset with TimeSpan's general short pattern in the game's culture; for
			// example, 65000 ms gives 0:01:05 in the invariant culture.
			AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30)) { Text = TimeSpan.FromMilliseconds(TargetOffset).ToString("g", GameBase.EffectiveCulture), Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, AutoSizeAxes = Axes.Both, X = 40 });

			AddInternal(new SpriteIcon()
			{
				Anchor = Anchor.CentreLeft,
				Origin = Anchor.CentreLeft,
				Colour = EditorScreen.BookmarksColour,
				Size = new(30),
				Margin = new(5),
				Icon = FontAwesome.Solid.Bookmark
			});

			// Rows 1 to 10 also show the last digit of their index over the icon, so row 10 shows
			// 0.
			if (Index <= 10)
				AddInternal(new SpriteText() { Anchor = Anchor.CentreLeft, Origin = Anchor.Centre, Y = -2.5f, Colour = GameColors.Foreground2, X = 20, Font = new("Varela", 20), Text = Index.ToString().Last().ToString() });

			// The delete button only raises OnRemove; BookmarksMenu removes the bookmark and
			// rebuilds.
			AddInternal(new UISmallButton(NorlaRix.Game.Localisation.Strings.System.GlobalStrings.Delete, new(-20, 0), new(100, 30), GameColors.Primary, () => OnRemove?.Invoke(), Anchor.CentreRight, Anchor.CentreRight));
		}

		protected override bool OnHover(HoverEvent e)
		{
			base.OnHover(e);

			// A duration of 0 switches the colour at once; returning true keeps the hover from
			// reaching drawables behind.
			_bg.FadeColour(GameColors.Foreground4, 0);

			return true;
		}

		protected override void OnHoverLost(HoverLostEvent e)
		{
			base.OnHoverLost(e);

			_bg.FadeColour(GameColors.Foreground2, 0);
		}

		public event Action OnRemove;

		protected override bool OnClick(ClickEvent e)
		{
			base.OnClick(e);

			// Seeks whichever track is current to this bookmark's offset.
			AudioManager.CurrentTrack.Seek(TargetOffset);

			return true;
		}
	}
}
