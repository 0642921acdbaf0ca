/*
 * A collapsible tree node in the song-selection playlist browser that shows one PlaylistFolder
 * and, recursively, its subfolders and playlists. Load builds a clickable header row (except for
 * the root), two buttons that appear on hover to add a folder or playlist, and a masked Content
 * container holding one FolderSprite or PlaylistSprite per model item. Each frame, Update
 * re-stacks the children and sets this node's height to 50 plus Content's height, so parents grow
 * as nested folders open. Create, rename and delete edit the PlaylistFolder models directly and
 * raise TriggerChange to report the change.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Models.SongSelection.Playlists;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection.Playlists.Elements;

public partial class FolderSprite : Container
{
    /// <summary>
    /// Header text offset and child indent: children are anchored top-right with width DrawWidth -
    /// 55 (5 under the root), so a 500-wide node gives 445-wide children shifted 55 units to the
    /// right.
    /// </summary>
    private const float STEP = 55;

    private SpriteIcon _folderIcon = null!;

    private SpriteText _folderText = null!;

    private NorlaRixTextBox _folderTextBox = null!;

    /// <summary>
    /// Total stacked height of all children, recomputed every frame; ToggleOpen animates Content
    /// toward this value when opening.
    /// </summary>
    private float _height;
    private InputManager _input = null!;
    private FlexContainer _newFolderButton = null!;
    private FlexContainer _newPlaylistButton = null!;
    /// <summary>
    /// Whether Content is expanded; the root sets this to true once loaded, because it has no
    /// header to click.
    /// </summary>
    private bool _opened;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;
    
    [Resolved]
    private PlaylistManager PlaylistManager { get; set; } = null!;
    
    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    public FolderSprite(PlaylistFolder folder)
    {
        Folder = folder;
    }

    public PlaylistFolder Folder { get; set; }

    public event Action<Playlist>? TriggerChange;

    public event Action<Playlist?>? OnPlaylistSelected;

    public Container Content { get; private set; } = null!;

    public bool Root
    {
        get;
        init;
    }

    public bool NewFolder
    {
        get;
        init;
    }

    public bool IsOpen { get; private set; } = false;

    private void RecalculateContent()
    {
        float heightSum = 0;

        // Subfolders come first and playlists after, each group sorted by Name; three children 50
        // units tall get Y 0, 50 and 100, for a sum of 150.
        foreach (Drawable? item in Content.Where(s => s is FolderSprite).OrderBy(s => s.Name)
                     .Concat(Content.Where(s => s is PlaylistSprite).OrderBy(s => s.Name)))
        {
            item.Y = heightSum;
            heightSum += item.DrawHeight;
        }

        // Content.Height is written directly only when no resize animation is still running and
        // the node is open, or for the root. This keeps it from overriding ToggleOpen's tween
        // while still following later changes, such as a nested folder expanding.
        if (( Content.LatestTransformEndTime <= Content.Clock.CurrentTime
              && _opened ) || Root)
        {
            Content.Height = heightSum;
        }

        _height = heightSum;
    }

    /// <summary>
    /// Returning true consumes the click, so it does not also reach the drawables behind this node.
    /// </summary>
    protected override bool OnClick(ClickEvent e)
    {
        base.OnClick(e);
        return true;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // The input manager can only be found after loading; Update checks it for null until then.
        OnLoadComplete += _ => { _input = GetContainingInputManager(); };
        if (!Root)
        {
            // Needs Width to be set before loading, as the parent does; subtracting 120 leaves
            // room on the right for the two 50-unit buttons, the second sitting 60 units in.
            FlexContainer back = new()
            {
                Height = 50,
                Masking = true,
                CornerRadius = 10,
                Width = DrawWidth - 120,
            };

            Box bg = new()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(0.3f),
                Alpha = 0
            };

            back.Add(bg);

            back.OnHoverEvent += _ => { bg.FadeIn(100); };
            back.OnHoverLostEvent += _ => { bg.FadeOut(100); };

            back.OnClickEvent += _ => { ToggleOpen(); };

            back.OnDoubleClickEvent += _ => { Schedule(FocusRename); };

            back.OnRightClickEvent += OpenContextualMenu;

            back.Add(_folderIcon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Folder,
                Size = new Vector2(40),
                Colour = GameColors.Secondary,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 10
            });
            back.Add(_folderText = new SpriteText
            {
                Text = Folder.Name,
                Font = new FontUsage("Varela", 30),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = STEP
            });
            back.Add(_folderTextBox = new NorlaRixTextBox
            {
                Text = Folder.Name,
                PlaceholderText = Folder.Name,
                Alpha = 0,
                Height = back.Height,
                Width = back.Width,
                CommitOnFocusLost = true
            });

            // Built on hover, so the counts reflect the current model: direct subfolders and
            // playlists, with the description giving the number of distinct sets across the whole
            // subtree.
            back.GetTooltipTask = () =>
                new BasicTooltip(SongSelectionStrings.FolderEnumerating(
                    Folder.Content.Count(s => s is PlaylistFolder),
                    Folder.Content.Count(s => s is Playlist))!)
                {
                    Description = SongSelectionStrings.GetTotalBeatmapSetsInFolder(CountFolder(Folder).Count)!
                };
            
            _folderTextBox.OnCommit += OnRename;
            
            // A new folder opens with an empty box, so the placeholder (the default name) shows;
            // committing it empty falls back to that placeholder in OnRename.
            if (NewFolder)
            {
                _folderTextBox.Text = string.Empty;
                Schedule(FocusRename);
            }

            AddInternal(back);
        }
        else
        {
            OnLoadComplete += _ => { _opened = true; };
        }

        float sizeBefore;

        AddInternal(_newFolderButton = new FlexContainer
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Size = new Vector2(50),
            Alpha = 0,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.White.Opacity(0.3f),
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Folder,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(40),
                    Colour = GameColors.Secondary,
                    Depth = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Plus,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.TopLeft,
                    X = 2,
                    Y = 2,
                    Size = new Vector2(20),
                    Depth = -1
                }
            ]
        });

        // The cast relies on the background Box being the first entry in Children.
        Box newFolderBg = (Box)_newFolderButton.Children[0];

        _newFolderButton.OnHoverEvent += _ => { newFolderBg.FadeIn(100); };
        _newFolderButton.OnHoverLostEvent += _ => { newFolderBg.FadeOut(100); };

        _newFolderButton.OnClickEvent += _ => { CreateNewFolder(); };

        _newFolderButton.TooltipText = SongSelectionStrings.CreateFolder;
        
        
        AddInternal(_newPlaylistButton = new FlexContainer
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Size = new Vector2(50),
            Masking = true,
            CornerRadius = 10,
            Alpha = 0,
            X = -60,
            Children =
            [
                new Box
                {
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.White.Opacity(0.3f),
                    Alpha = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.CompactDisc,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(40),
                    Colour = GameColors.Tertiary,
                    Depth = 0
                },
                new SpriteIcon
                {
                    Icon = FontAwesome.Solid.Plus,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.TopLeft,
                    X = 2,
                    Y = 2,
                    Size = new Vector2(20),
                    Depth = -1
                }
            ]
        });
        
        Box newPlaylistBg = (Box)_newPlaylistButton.Children[0];

        _newPlaylistButton.OnHoverEvent += _ => { newPlaylistBg.FadeIn(100); };
        _newPlaylistButton.OnHoverLostEvent += _ => { newPlaylistBg.FadeOut(100); };
        
        _newPlaylistButton.OnClickEvent += _ => { CreateNewPlaylist(); };

        _newPlaylistButton.TooltipText = SongSelectionStrings.CreatePlaylist;

        // Starts at height 0, so the folder is collapsed; Update places it below the 50-unit
        // header by making this node 50 + Content.Height tall.
        Content = new Container
            { Masking = true, RelativeSizeAxes = Axes.X, Height = 0, Anchor = Anchor.BottomCentre, Origin = Anchor.BottomCentre };

        sizeBefore = Root ? 5 : STEP;

        foreach (IPlaylistFolderItem? item in Folder.Content)
        {
            switch (item)
            {
                case PlaylistFolder pf:
                {
                    FolderSprite folderSprite = new(pf)
                    {
                        Width = DrawWidth - sizeBefore,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight
                    };
                    // `+=` copies the handlers attached at this moment, so subscribers must attach
                    // to this node before it loads to reach its descendants.
                    folderSprite.TriggerChange += TriggerChange;
                    folderSprite.OnPlaylistSelected += OnPlaylistSelected;
                    Content.Add(folderSprite);
                } 
                break;
                
                case Playlist pl:
                {
                    PlaylistSprite playlistSprite = new(pl)
                    {
                        Width = DrawWidth - sizeBefore,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopRight
                    };
                    playlistSprite.TriggerChange += TriggerChange;
                    playlistSprite.OnPlaylistSelected += OnPlaylistSelected;
                    Content.Add(playlistSprite);
                } 
                break;
            }
        }

        AddInternal(Content);
    }

    private void OpenContextualMenu(MouseDownEvent @event)
    {
        List<IContextableItem?> items =
        [
            new ContextableTitle(Folder.Name),
            new ContextableButton(SongSelectionStrings.CreateFolder, CreateNewFolder, true, FontAwesome.Solid.FolderPlus),
            new ContextableButton(SongSelectionStrings.CreatePlaylist, CreateNewPlaylist, true, FontAwesome.Solid.CompactDisc),
            new ContextableButton(GlobalStrings.Rename, FocusRename, true, FontAwesome.Solid.Tag),
            new ContextableButton(GlobalStrings.Delete, DeleteFolder, true, FontAwesome.Solid.Trash) { Colour = Colour4.Red }
        ];

        GameBase.ShowContextMenu(items, @event.ScreenSpaceMousePosition);
    }

    private void DeleteFolder()
    {
        // The root has no parent FolderSprite whose model could drop it.
        if (Root)
            throw new InvalidOperationException("Tried to delete root folder");
        
        // The dialog is awaited off the update thread; Schedule returns to this drawable's thread
        // before the tree and the model are changed.
        Task.Run(async () =>
        {
            if (await Overlays.ShowYesNoDialog(Folder.Name, GlobalStrings.DeletePrompt(Folder.Name)))
                Schedule(() =>
                {
                    ((Parent?.Parent as FolderSprite)!).Folder.Content.Remove(Folder);
                    Expire();
                    TriggerChange?.Invoke(null!);
                    // Passing null clears the selection, in case a playlist inside the deleted
                    // folder was selected.
                    OnPlaylistSelected?.Invoke(null);
                });
        });
    }

    /// <summary>
    /// Collects the union of set identifiers from every playlist in the subtree, removing
    /// duplicates; a playlist with {x, y} plus a nested one with {y, z} gives 3.
    /// </summary>
    private List<string> CountFolder(PlaylistFolder folder)
    {
        List<string> itemsCount = [];

        foreach (IPlaylistFolderItem item in folder.Content)
        {
            switch (item)
            {
                case Playlist pl:
                    itemsCount = itemsCount.Concat(pl.Sets).Distinct().ToList();
                    break;
                
                case PlaylistFolder pf:
                    itemsCount = itemsCount.Concat(CountFolder(pf)).Distinct().ToList();
                    break;
            }
        }
        
        return itemsCount;
    }

    protected override bool OnHover(HoverEvent e)
    {
        base.OnHover(e);
        return true;
    }

    protected override void Update()
    {
        RecalculateContent();

        // The root always shows the add buttons. Other nodes show them only while the mouse is
        // inside this node and less than one button height below its top edge, that is, over the
        // header row.
        bool shouldShowNewFolderButton = Root
                                         || ( _input is not null
                                              && Contains(_input.CurrentState.Mouse.Position)
                                              && _input.CurrentState.Mouse.Position.Y - ScreenSpaceDrawQuad.TopRight.Y
                      < _newFolderButton.ScreenSpaceDrawQuad.Height );
        
        _newFolderButton.FadeTo(shouldShowNewFolderButton ? 1 : 0, 100);
        _newPlaylistButton.FadeTo(shouldShowNewFolderButton ? 1 : 0, 100);

        // Content is bottom-anchored, so the fixed 50 units sit above it: for the header row, or
        // for the add buttons on the root.
        Height = 50 + Content.Height;

        base.Update();
    }

    private void ToggleOpen()
    {
        _opened = !_opened;
        // Closing shrinks to 0; opening grows to the height measured in the last
        // RecalculateContent.
        Content.ResizeHeightTo(_opened ? _height : 0, 100);

        if (!Root)
        {
            _folderIcon.Icon = _opened ? FontAwesome.Solid.FolderOpen : FontAwesome.Solid.Folder;
        }
    }

    private void CreateNewPlaylist()
    {
        // The folder is opened first so the new child is visible straight away.
        if (!_opened)
        {
            ToggleOpen();
        }

        // The playlist is placed under this folder's full path; its sprite is positioned by the
        // next Update's RecalculateContent.
        Playlist models = new()
        {
            Name = SongSelectionStrings.NewPlaylist.ToString(),
            Folder = Folder.FullPath
        };

        float sizeBefore = Root ? 5 : STEP;

        PlaylistSprite playlistSprite = new(models)
        {
            NewPlaylist = true,
            Width = DrawWidth - sizeBefore,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight
        };
        
        playlistSprite.TriggerChange += TriggerChange;
        playlistSprite.OnPlaylistSelected += OnPlaylistSelected;

        // The model and the sprite are added together so the tree and Folder.Content stay in step.
        Folder.Content.Add(models);

        Content.Add(playlistSprite);
    }

    private void CreateNewFolder()
    {
        if (!_opened)
        {
            ToggleOpen();
        }

        // The new folder's Path is this folder's FullPath, making it a child of this one.
        PlaylistFolder models = new()
        {
            Name = SongSelectionStrings.NewFolder.ToString(),
            Path = Folder.FullPath
        };

        float sizeBefore = Root ? 5 : STEP;

        FolderSprite playlistSprite = new(models)
        {
            NewFolder = true,
            Width = DrawWidth - sizeBefore,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight
        };
        
        playlistSprite.TriggerChange += TriggerChange;
        playlistSprite.OnPlaylistSelected += OnPlaylistSelected;

        Folder.Content.Add(models);

        Content.Add(playlistSprite);
    }

    public void FocusRename()
    {
        // Focus moves on a later frame, while the swap to the text box happens at once;
        // _folderText and _folderIcon exist only on non-root nodes.
        Schedule(() => { GetContainingInputManager().ChangeFocus(_folderTextBox); });
        _folderText.Alpha = 0;
        _folderIcon.Alpha = 0;
        _folderTextBox.Alpha = 1;
    }

    /// <summary>
    /// Makes a name unique among its siblings. '/' becomes '-' because GetFullPath uses '/' as the
    /// separator. If "Rock" and "Rock (1)" both collide, the result is "Rock (2)".
    /// </summary>
    public string FindAvailableName(string name)
    {
        if (name.Contains('/'))
        {
            name = name.Replace('/', '-');
        }

        if (!PlaylistManager.DoPathsCollide(GetFullPath(name)))
        {
            return name;
        }

        int number = 1;

        while (PlaylistManager.DoPathsCollide(GetFullPath($"{name} ({number})")))
        {
            number++;
        }

        return $"{name} ({number})";
    }

    /// <summary>
    /// Folder.Path is the parent's path, so this builds a sibling path; a null Path means a
    /// top-level name.
    /// </summary>
    private string GetFullPath(string name)
        => Folder.Path is null ? name : Folder.Path + '/' + name;

    /// <summary>
    /// newText tells whether the committed text differs from before; the header is restored either
    /// way, but the model changes only when it does.
    /// </summary>
    private void OnRename(TextBox sender, bool newText)
    {
        if (string.IsNullOrWhiteSpace(sender.Text))
        {
            // A blank name reverts to the placeholder, which holds the folder's name from when the
            // box was created.
            sender.Text = sender.PlaceholderText.ToString();
        }

        _folderText.Alpha = 1;
        _folderIcon.Alpha = 1;
        _folderTextBox.Alpha = 0;

        if (!newText) return;

        // The text is trimmed before the collision check, so "  Rock " and "Rock" count as the
        // same name.
        string text = sender.Text.Trim();
        text = FindAvailableName(text);
        _folderTextBox.Text = text;
        Folder.Name = text;

        _folderText.Text = text;
        // Called only after Folder.Name has been set, so it works with the new name.
        Folder.UpdateChildNames();
        
        TriggerChange?.Invoke(null!);
    }
}
