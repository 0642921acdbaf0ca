/*
 * Drop-down playlist picker. A header bar toggles a collapsible panel holding a scrollable folder
 * tree built from PlaylistManager.RootFolder. Picking a playlist in the tree updates the header's
 * icon, name and close button, maps the playlist's set folders to loaded beatmap sets through
 * MapManager, and raises OnPlaylistSelected with them. Any change reported by the tree saves the
 * whole tree back through PlaylistManager. Each frame, Update resizes the sub menu to fit its
 * content, and also resizes the panel while it is open.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Models.SongSelection.Playlists;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.SongSelection.Playlists.Elements;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using osuTK;
using NorlaRix.Game.Models;

namespace NorlaRix.Game.UI.Elements.SongSelection.Playlists;

public partial class PlaylistExplorer : Container
{
	/// <summary>
	/// Cap for the scroll area; Update adds a 30 unit margin on top of the clamped content height.
	/// </summary>
	const float SCROLL_HEIGHT = 600;

	/// <summary>
	/// Bottom-anchored panel whose height animates between 0 (closed) and the sub menu height
	/// (open); Depth 1 draws it behind the header.
	/// </summary>
	private Container _available;
	[Resolved]
	private PlaylistManager PlaylistManager { get; set; }
	[Resolved]
	private MapManager MapManager { get; set; }
	public Playlist Selected { get; private set; } = null;

	/// <summary>
	/// Raised with the resolved sets, or with an empty list when the selection is cleared or none
	/// of its folders match a loaded set.
	/// </summary>
	public event Action<List<BeatmapSet>> OnPlaylistSelected;
	private bool _opened = false;

	public SpriteIcon Icon { get; set; }
	public SpriteText SelectedText { get; set; }
	public FlexContainer CloseIcon { get; set; }
	public FolderSprite RootFolderSprite { get; set; }
	public override bool AcceptsFocus => true;

	public ScrollableSection SubMenu { get; set; }

	[BackgroundDependencyLoader]
	private void Load()
	{
		AutoSizeAxes = Axes.Y;
		Masking = true;

		Box hoverBox;

		FlexContainer buttonContainer = new FlexContainer
		{
			RelativeSizeAxes = Axes.X,
			Height = 70,
			Masking = true,
			CornerRadius = 10,
			Children = new Drawable[]
			{
				new Box
				{
					RelativeSizeAxes = Axes.Both,
					Colour = GameColors.Foreground1,
					Depth = 1
				},
				hoverBox = new Box
				{
					RelativeSizeAxes = Axes.Both,
					Colour = Colour4.White.Opacity(0.1f),
					Depth = -1,
					Alpha = 0
				},
				Icon = new SpriteIcon
				{
					Icon = FontAwesome.Solid.CompactDisc,
					Size = new Vector2(50),
					Anchor = Anchor.CentreLeft,
					Origin = Anchor.CentreLeft,
					Colour = GameColors.Tertiary,
					X = 10,
					Alpha = 0
				},
				SelectedText = new SpriteText
				{
					Anchor = Anchor.CentreLeft,
					Origin = Anchor.CentreLeft,
					Text = SongSelectionStrings.SelectPlaylist,
					X = 10,
					Alpha = 0.5f,
					Font = new FontUsage("Varela", 35)
				},
				CloseIcon = new FlexContainer
				{
					Anchor = Anchor.CentreRight,
					Origin = Anchor.CentreRight,
					AutoSizeAxes = Axes.Both,
					X = -20,
					Alpha = 0,
					Colour = Colour4.White.Opacity(0.6f),
					Children = new[]
					{
						new SpriteIcon
						{
							Icon = FontAwesome.Solid.Times,
							Size = new Vector2(30)
						}
					}
				}
			}
		};

		buttonContainer.OnClickEvent += _ => { ToggleOpen(); };
		buttonContainer.OnHoverEvent += _ => { hoverBox.FadeIn(100); };
		buttonContainer.OnHoverLostEvent += _ => { hoverBox.FadeOut(100); };

		CloseIcon.OnClickEvent += _ =>
		{
			// Clearing with null hides the disc and close icons, restores the faded placeholder
			// text and raises the event with an empty list.
			SelectPlaylist(null);
		};

		CloseIcon.OnHoverEvent += _ =>
		{
			CloseIcon.FadeColour(Colour4.Red, 100);
		};

		CloseIcon.OnHoverLostEvent += _ =>
		{
			CloseIcon.FadeColour(Colour4.White.Opacity(0.6f), 100);
		};

		_available = new Container()
		{
			Masking = true,
			CornerRadius = 5,
			RelativeSizeAxes = Axes.X,
			Height = 0,
			Depth = 1,
			Anchor = Anchor.BottomCentre,
			Origin = Anchor.BottomCentre,
			Margin = new MarginPadding { Top = 60 },
			Children = new Drawable[]
			{
				new Box
				{
					RelativeSizeAxes = Axes.Both,
					Colour = GameColors.Background,
					Depth = 1,
				},
				SubMenu = new ScrollableSection(Direction.Vertical)
				{
					ClampExtension = 0,
					RelativeSizeAxes = Axes.X,
					Depth = -1,
					Y = 15,
					Height = SCROLL_HEIGHT,
				}
			}
		};

		RootFolderSprite = new FolderSprite(PlaylistManager.RootFolder)
		{
			Root = true,
			Width = 470,
		};

		SubMenu.Add(RootFolderSprite);

		// Tree edits are saved; a playlist chosen anywhere in the tree becomes the selection.
		RootFolderSprite.TriggerChange += SaveFromRootFolder;
		RootFolderSprite.OnPlaylistSelected += SelectPlaylist;


		Children = new Drawable[]
		{
			buttonContainer,
			_available
		};
	}

	void ToggleOpen()
	{
		_opened = !_opened;
		// Opening targets the height Update last computed, so the panel fits the current tree;
		// closing collapses it to 0 over 100 ms.
		_available.ResizeHeightTo(_opened ? SubMenu.Height : 0, 100, Easing.Out);
	}

	protected override void Update()
	{
		// Max needs at least one child, which Load guarantees by adding RootFolderSprite. For
		// example, a lowest child bottom of 400 gives 430, while 900 clamps to 600 and gives 630.
		var height = 30 + Math.Min(SubMenu.Children.Max(s => s.DrawRectangle.BottomLeft.Y), SCROLL_HEIGHT);

		SubMenu.Height = height;

		// While open, the panel follows the computed height once SubMenu has no transform still
		// running, so it grows or shrinks as folders expand.
		if (_opened && SubMenu.LatestTransformEndTime <= SubMenu.Clock.CurrentTime)
		{
			_available.Height = height;
		}
		base.Update();
	}

	private void SelectPlaylist(Playlist playlist)
	{
		List<BeatmapSet> sets = new();
		Selected = playlist;

		Icon.FadeTo(playlist != null ? 1 : 0);

		SelectedText.Text = playlist != null ? playlist.Name : SongSelectionStrings.SelectPlaylist;
		SelectedText.Alpha = playlist != null ? 1 : 0.5f;
		// Shifting the text to 70 leaves room for the 50 unit disc icon placed at X 10.
		SelectedText.X = playlist != null ? 70 : 10;

		CloseIcon.FadeTo(playlist != null ? 1 : 0);

		if (playlist != null)
		{
			foreach (var value in playlist.Sets)
			{
				// Each entry is a folder name under MapFolder; entries with no matching loaded set
				// are skipped.
				var set = MapManager.GetSetByFolder(System.IO.Path.Combine(MapManager.MapFolder, value));

				if (set != null)
				{
					sets.Add(set);
				}
			}
		}

		OnPlaylistSelected?.Invoke(sets);
	}

	private void SaveFromRootFolder(Playlist playlist)
	{
		if (Selected != null)
		{
			// Only a change to the currently selected playlist re-runs selection, refreshing its
			// header name and set list.
			if (Selected == playlist)
			{
				SelectPlaylist(playlist);
			}
		}


		// Every tree change saves the whole tree from the root, whether or not anything is
		// selected.
		PlaylistManager.SavePlaylists(RootFolderSprite.Folder);
	}
}
