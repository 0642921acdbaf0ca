/*
 * Drawable row for one playlist. Clicking the background selects it, and a double-click or the
 * context menu opens an inline rename. A right-side button adds or removes the current map set,
 * and delete asks for confirmation first. Changes are made directly on the shared Playlist object
 * and then reported through TriggerChange. Update recomputes the hover visuals every frame from
 * the mouse position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.SongSelection.Playlists;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection.Playlists.Elements;

public partial class PlaylistSprite : Container
{
    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    [Resolved]
    private PlaylistManager PlaylistManager { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    public Playlist Playlist { get; set; }

    private FlexContainer _addCurrentSongToPlaylist = null!;
    private SpriteIcon _addIcon = null!;
    private FlexContainer _background = null!;
    private InputManager _input = null!;
    private SpriteIcon _noteIcon = null!;

    /// <summary>
    /// Hover is polled by checking the mouse position against this drawable rather than taken from
    /// hover events. It stays false until load completes and _input is assigned, so Update can run
    /// safely before then.
    /// </summary>
    private bool IsHovering => _input != null && Contains(_input.CurrentState.Mouse.Position);
    /// <summary>
    /// Membership is keyed by the file name of the current set's path, not the full path. This
    /// is false when no set is current.
    /// </summary>
    private bool SetPresent => MapManager.CurrentSet is { } currentSet && Playlist.Sets.Contains(Path.GetFileName(currentSet.SetPath));

    private SpriteIcon _playlistIcon = null!;
    private SpriteText _playlistText = null!;

    private NorlaRixTextBox _playlistTextBox = null!;

    /// <summary>
    /// Read only in Load. When true, the textbox starts empty and rename is focused at once.
    /// </summary>
    public bool NewPlaylist { get; init; }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Raised after a membership toggle or rename with the changed playlist, and with null after
    /// deletion.
    /// </summary>
    public event Action<Playlist>? TriggerChange;

    /// <summary>
    /// Raised with the playlist on a background click, and with null after deletion.
    /// </summary>
    public event Action<Playlist> OnPlaylistSelected;

    public PlaylistSprite(Playlist playlist)
    {
        Playlist = playlist;

        Height = 50;
        Masking = true;
        CornerRadius = 10;
    }

    [BackgroundDependencyLoader]
    [SuppressMessage("Interoperability", "CA1422:Validate platform compatibility")]
    private void Load()
    {
        // The input manager is fetched once load completes; IsHovering depends on it.
        OnLoadComplete += _ => { _input = GetContainingInputManager(); };

        // The width is fixed at load to Width minus 55, so it does not follow later resizes of
        // this sprite.
        _background = new FlexContainer { RelativeSizeAxes = Axes.Y, Width = Width - 55, Masking = true, CornerRadius = 10 };

        _background.Colour = Colour4.White.Opacity(0.3f);
        _background.Alpha = 0;
        _background.Child = new Box { RelativeSizeAxes = Axes.Both };

        _background.OnClickEvent += _ => OnPlaylistSelected.Invoke(Playlist);
        // The tooltip is built on demand, so the set count reflects the playlist at hover time.
        _background.GetTooltipTask = () => new BasicTooltip(SongSelectionStrings.PlaylistEnumerating(Playlist.Sets.Count));
        _background.OnRightClickEvent += OpenContextualMenu;
        _background.OnDoubleClickEvent += _ => FocusRename();

        Add(_background);

        Add(_playlistIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.CompactDisc,
            Size = new Vector2(40),
            Colour = GameColors.Tertiary,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 10
        });

        Add(_playlistText = new SpriteText
        {
            Text = Playlist.Name,
            Font = new FontUsage("Varela", 30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 55
        });

        // The textbox stays hidden until FocusRename. CommitOnFocusLost makes clicking away commit
        // the edit through OnRename.
        Add(_playlistTextBox = new NorlaRixTextBox
        {
            Text = Playlist.Name,
            PlaceholderText = Playlist.Name,
            Alpha = 0,
            Height = Height,
            Width = _background.Width,
            CommitOnFocusLost = true
        });

        Box addCurrentBg;

        // Depth orders the layers as the hover box (1) behind the note (0), with the small badge
        // (-1) on top. The badge's TopLeft origin at the centre, offset by 2, places it in the
        // note's lower-right quadrant.
        _addCurrentSongToPlaylist = new FlexContainer { Anchor = Anchor.TopRight, Origin = Anchor.TopRight, Size = new Vector2(50), Masking = true, CornerRadius = 10, Children = new Drawable[]
        {
            addCurrentBg = new Box { Depth = 1, RelativeSizeAxes = Axes.Both, Alpha = 0, Colour = Colour4.White.Opacity(0.3f) },
            _noteIcon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Music,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Size = new Vector2(40),
                Colour = GameColors.Primary,
                Depth = 0
            },
            _addIcon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Plus,
                Anchor = Anchor.Centre,
                Origin = Anchor.TopLeft,
                X = 2,
                Y = 2,
                Size = new Vector2(20),
                Depth = -1
            }
        }};

        _addCurrentSongToPlaylist.OnHoverEvent += _ => addCurrentBg.FadeIn(100);
        _addCurrentSongToPlaylist.OnHoverLostEvent += _ => addCurrentBg.FadeOut(100);
        _addCurrentSongToPlaylist.OnClickEvent += _ => CurrentSongClick();
        _addCurrentSongToPlaylist.GetTooltipTask = () => new BasicTooltip(SetPresent ? SongSelectionStrings.RemoveSetFromPlaylist : SongSelectionStrings.AddSetToPlaylist);

        AddInternal(_addCurrentSongToPlaylist);

        _playlistTextBox.OnCommit += OnRename;

        // For a new playlist the text is cleared. An empty commit then falls back to the
        // placeholder, which holds the starting name.
        if (!NewPlaylist)
            return;

        _playlistTextBox.Text = string.Empty;
        FocusRename();
    }

    /// <summary>
    /// Slashes become '-' because the name is later joined to the folder with '/'. Numbered
    /// suffixes count up from 1 until a path no longer collides. For example, if "Mix" and "Mix
    /// (1)" are both taken, the result is "Mix (2)".
    /// </summary>
    public string FindAvailableName(string name)
    {
        if (name.Contains('/'))
            name = name.Replace('/', '-');

        if (!PlaylistManager.DoPathsCollide(GetFullPath(name)))
            return name;

        var num = 1;

        while (PlaylistManager.DoPathsCollide(GetFullPath($"{name} ({num})")))
            num++;

        return $"{name} ({num})";
    }

    private string GetFullPath(string name)
    {
        // A null folder means the name is used on its own; otherwise the path is "Folder/name".
        return Playlist.Folder == null ? name : Playlist.Folder + "/" + name;
    }

    private void CurrentSongClick()
    {
        if (MapManager.CurrentSet == null)
            return;

        // Membership is toggled by the set path's file name, the same key SetPresent checks.
        if (SetPresent)
            Playlist.Sets.Remove(Path.GetFileName(MapManager.CurrentSet.SetPath));
        else
            Playlist.Sets.Add(Path.GetFileName(MapManager.CurrentSet.SetPath));

        TriggerChange?.Invoke(Playlist);
    }

    [SuppressMessage("Interoperability", "CA1422:Validate platform compatibility")]
    private void OpenContextualMenu(MouseDownEvent @event)
    {
        // The menu is rebuilt on each right-click, so the add/remove label and icon match the
        // state when it opens.
        var toSend = new List<IContextableItem>
        {
            new ContextableTitle(Playlist.Name),
            new ContextableButton(SetPresent ? SongSelectionStrings.RemoveSetFromPlaylist : SongSelectionStrings.AddSetToPlaylist, CurrentSongClick, true, SetPresent ? FontAwesome.Solid.Minus : FontAwesome.Solid.Plus),
            new ContextableButton(GlobalStrings.Rename, FocusRename, true, FontAwesome.Solid.Tag),
            new ContextableButton(GlobalStrings.Delete, DeletePlaylist, true, FontAwesome.Solid.Trash) { Colour = Colour4.Red }
        };

        GameBase.ShowContextMenu(toSend, @event.ScreenSpaceMousePosition);
    }

    private void DeletePlaylist()
    {
        // The dialog is awaited off the update thread. The removal and notifications are scheduled
        // back onto this drawable.
        Task.Run(async () =>
        {
            if (!await Overlays.ShowYesNoDialog(Playlist.Name, GlobalStrings.DeletePrompt(Playlist.Name))) return;

            Schedule(() =>
            {
                ((Parent!.Parent as FolderSprite)!).Folder.Content.Remove(Playlist);

                Expire(false);

                // Both events receive null so listeners can tell that the playlist was deleted.
                TriggerChange!.Invoke(null!);
                OnPlaylistSelected.Invoke(null!);
            });
        });
    }

    public void FocusRename()
    {
        // The focus change is deferred because FocusRename also runs from Load, before the input
        // manager may be reachable.
        Schedule(() => { GetContainingInputManager().ChangeFocus(_playlistTextBox); });
        _playlistText.Alpha = 0;
        _playlistIcon.Alpha = 0;
        _playlistTextBox.Alpha = 1;
    }

    /// <summary>
    /// A blank entry reverts to the placeholder, which is the name at load time, not the latest
    /// rename. The label and icon are restored in every case. newText false means the text is
    /// unchanged, so nothing is renamed.
    /// </summary>
    private void OnRename(TextBox sender, bool newText)
    {
        if (string.IsNullOrWhiteSpace(sender.Text))
            sender.Text = sender.PlaceholderText.ToString();

        _playlistText.Alpha = 1;
        _playlistIcon.Alpha = 1;
        _playlistTextBox.Alpha = 0;

        if (!newText)
            return;

        // The entry is trimmed and then de-duplicated. For example, " Chill/Lo " becomes
        // "Chill-Lo", or "Chill-Lo (1)" if that name is taken.
        var newName = sender.Text.Trim();
        newName = FindAvailableName(newName);

        _playlistText.Text = newName;
        _playlistTextBox.Text = newName;

        Playlist.Name = newName;
        TriggerChange?.Invoke(Playlist);
    }

    protected override void Update()
    {
        // Set Stuff
        _background.FadeTo(IsHovering ? 1 : 0, 100);
        // When hovered, the note shows 0.7 if the set is present and 1 if absent. When not
        // hovered, it shows 0.1 if present and 0.4 if absent.
        _noteIcon.FadeTo(IsHovering ? SetPresent ? 0.7f : 1f : SetPresent ? 0.1f : 0.4f, 100);
        _addIcon.Alpha = IsHovering ? 1 : SetPresent ? 0.4f : 1f;
        // If the set is present, the badge is a red Times icon on hover and a lime Check (alpha
        // 0.4) otherwise. If absent, it is a white Plus.
        _addIcon.Icon = SetPresent ? IsHovering ? FontAwesome.Solid.Times : FontAwesome.Solid.Check : FontAwesome.Solid.Plus;
        _addIcon.Colour = SetPresent ? IsHovering ? Colour4.Red : Colour4.Lime : Colour4.White;

        base.Update();
    }
}
