/*
 * A modal file picker. Load builds a fixed 1500×950 layout and lists the starting directory.
 * Search is the central step: it records history, clears the list, reads the folder on a
 * background task, and schedules one row per entry onto the update thread. Filter then hides rows
 * and restacks the visible ones 45 units apart in ID order. Navigation works through the
 * back/forward stacks, the quick-access buttons, the keyboard and extra mouse buttons, and an
 * empty path lists drives instead of files. The result is left in FilePath and IsOpen, which
 * SelectFile and CloseWithoutSelect set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.FilePickers;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.IO;
using NorlaRix.Game.UI.Elements.FilePickers.Modules;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osuTK;
using osuTK.Input;
using File = NorlaRix.Game.Models.IO.File;

namespace NorlaRix.Game.UI.Elements.FilePickers;

public class WindowsFilePicker : Container, IFilePicker
{
    [Resolved]
    private GameHost GameHost { get; set; }
    [Resolved]
    private GameBase GameBase { get; set; }
    [Resolved]
    private OverlayManager Overlays { get; set; }
    [Resolved]
    private Platform.Providers.IPlatformProvider PlatformProvider { get; set; }
    [Resolved]
    private MapManager MapManager { get; set; }
    /// <summary>
    /// Set only by SelectFile, and only when the typed text resolves to an existing file. Load
    /// resets it to null, so a picker closed with Cancel or Escape leaves it null.
    /// </summary>
    public string FilePath { get; set; }

    protected ScrollableSection MainDirectorySection { get; set; }
    protected Container LeftPanel { get; set; }
    protected TopUrlBar TopBar { get; set; }
    protected NorlaRixUiTextBox SearchBar { get; set; }
    protected Container ImagePreviewContainer { get; set; }
    /// <summary>
    /// Browser-style history. A Search that updates the stacks pushes the directory being left and
    /// clears NextStack. Previous and Next move the current directory between the two stacks and
    /// call Search without touching them again.
    /// </summary>
    protected Stack<string> PreviousStack { get; set; } = new Stack<string>();
    protected Stack<string> NextStack { get; set; } = new Stack<string>();

    /// <summary>
    /// Read only in Load, for the file bar placeholder and the toggle label, so it has to be set in
    /// the object initializer before the picker is loaded.
    /// </summary>
    public string Type { get; init; } = "";
    public bool IsOpen { get; private set; } = true;
    /// <summary>
    /// Mirrors the toggle switch. While true, Filter hides files whose Extension is not listed in
    /// Filters.
    /// </summary>
    public bool TargetOnly { get; private set; } = true;

    /// <summary>
    /// A "*" entry lets every file through. Otherwise each File.Extension must equal one of these
    /// strings exactly, because array Contains compares whole strings with case.
    /// </summary>
    public string[] Filters { get; set; } = ["*"];

    public WindowsFilePicker()
    {
        // A negative depth draws the picker in front of siblings with a higher depth.
        Depth = -0.999f;
    }

    /// <summary>
    /// Incremented by every Search. Background loads capture the value, and their scheduled
    /// callbacks do nothing once a newer Search has changed it.
    /// </summary>
    private int searchVersion;

    /// <summary>
    /// A get-only auto-property, so the desktop path is evaluated once and never changes. It serves
    /// as the start directory when no CurrentDirectory was set before Load.
    /// </summary>
    public static string LastDirectory { get; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    public string CurrentDirectory { get; set; }
    public NorlaRixUiTextBox FileSelectBar { get; set; }

    /// <summary>
    /// Checks the typed text in a fixed order: file relative to CurrentDirectory, file as typed,
    /// directory relative, directory as typed, then an error alert. Path.Combine returns its second
    /// argument when that argument is rooted. For example, CurrentDirectory "C:\Maps" with text
    /// "D:\a.png" checks "D:\a.png" in the first test.
    /// </summary>
    public void SelectFile()
    {
        if (System.IO.File.Exists(System.IO.Path.Combine(CurrentDirectory, FileSelectBar.Text)))
        {
            FilePath = System.IO.Path.Combine(CurrentDirectory, FileSelectBar.Text);
            // The picker is only faded out and flagged closed, not removed. Whatever owns it has
            // to react to IsOpen.
            this.FadeOut(200);
            IsOpen = false;
        }
        else if (System.IO.File.Exists(FileSelectBar.Text))
        {
            FilePath = FileSelectBar.Text;
            this.FadeOut(200);
            IsOpen = false;
        }
        else if (Directory.Exists(System.IO.Path.Combine(CurrentDirectory, FileSelectBar.Text)))
        {
            // A directory name navigates instead of selecting, and goes through history like any
            // other Search.
            Search(System.IO.Path.Combine(CurrentDirectory, FileSelectBar.Text));
        }
        else if (Directory.Exists(FileSelectBar.Text))
        {
            Search(FileSelectBar.Text);
        }
        else
        {
            Overlays.ShowAlert(PlatformStrings.FileNotFoundError, 5000, NotificationType.Error);
        }
    }

    /// <summary>
    /// Leaves FilePath as it was and shrinks to 0.7 scale while fading out.
    /// </summary>
    public void CloseWithoutSelect()
    {
        this.FadeOut(200);
        IsOpen = false;
        this.ScaleTo(0.7f, 200, Easing.In);
    }

    /// <summary>
    /// Narrows the list to 900 to make room for the 280-wide preview box on the right edge. The
    /// file is then read and decoded on a thread-pool task so the UI does not stall.
    /// </summary>
    public void ShowImagePreview(string url)
    {
        MainDirectorySection.Width = 900;
        ImagePreviewContainer.Clear();
        Task.Run(() =>
        {
            try
            {
                using Stream fs = System.IO.File.OpenRead(url);
                // The file is copied into memory so the file handle closes when the using block
                // ends, independent of the texture.
                Stream image = new MemoryStream();
                fs.CopyTo(image);
                // CopyTo leaves the position at the end of the stream. Without rewinding,
                // FromStream would read nothing.
                image.Seek(0, SeekOrigin.Begin);
                Texture tex = Texture.FromStream(GameHost.Renderer, image);
                Sprite sprite = new Sprite()
                {
                    Texture = tex,
                    Size = Vector2.One,
                    FillMode = FillMode.Fit,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    RelativeSizeAxes = Axes.Both
                };
                // The sprite is only attached through Schedule, which runs the add on the update
                // thread where the drawable tree is changed.
                Schedule(() => { ImagePreviewContainer.Add(sprite); });
            }
            catch (Exception e)
            {
                // Errors such as a missing file or an undecodable image are logged, and no preview
                // is added.
                Logger.Error(e, "Error loading image preview", LoggingTarget.Network);
                MainDirectorySection.Width = 1100;
            }
        });
    }

    /// <summary>
    /// Re-lays the listing in ID order, which is folders first and then files, as Search assigned
    /// them. Matching rows get Alpha 1 and Y = offset × 45 with no gaps, and the rest get Alpha 0
    /// but stay in the container. Name matching is a case-insensitive substring test. Example: rows
    /// with IDs 0, 1 and 2 where row 1 fails the test end with rows 0 and 2 at Y 0 and 45.
    /// </summary>
    public void Filter(string filter)
    {
        int offset = 0;
        if (TargetOnly)
        {
            if (string.IsNullOrEmpty(filter))
            {
                foreach (IDirectoryElement s in MainDirectorySection.OfType<IDirectoryElement>().OrderBy(s => s.ID))
                {
                    // Folders always pass. The "*" check short-circuits before the cast, so the
                    // cast to File runs only when no wildcard is present.
                    if (s.FileFolder is Folder || Filters.Contains("*") || Filters.Contains(((File)s.FileFolder).Extension))
                    {
                        ((Drawable)s).Alpha = 1;
                        ((Drawable)s).Y = offset * 45;
                        offset++;
                    }
                    else ((Drawable)s).Alpha = 0;
                }
            }
            else
            {
                foreach (IDirectoryElement s in MainDirectorySection.OfType<IDirectoryElement>().OrderBy(s => s.ID))
                {
                    if (s.Name.ToLower().Contains(filter.ToLower()) &&
                        (s.FileFolder is Folder || Filters.Contains("*") || Filters.Contains(((File)s.FileFolder).Extension)))
                    {
                        ((Drawable)s).Alpha = 1;
                        ((Drawable)s).Y = offset * 45;
                        offset++;
                    }
                    else ((Drawable)s).Alpha = 0;
                }
            }
        }
        else
        {
            // With the type toggle off, only the name filter applies and every file type is shown.
            if (string.IsNullOrEmpty(filter))
            {
                foreach (IDirectoryElement s in MainDirectorySection.OfType<IDirectoryElement>().OrderBy(s => s.ID))
                {
                    ((Drawable)s).Alpha = 1;
                    ((Drawable)s).Y = offset * 45;
                    offset++;
                }
            }
            else
            {
                foreach (IDirectoryElement s in MainDirectorySection.OfType<IDirectoryElement>().OrderBy(s => s.ID))
                {
                    if (s.Name.ToLower().Contains(filter.ToLower()))
                    {
                        ((Drawable)s).Alpha = 1;
                        ((Drawable)s).Y = offset * 45;
                        offset++;
                    }
                    else ((Drawable)s).Alpha = 0;
                }
            }
        }
    }

    /// <summary>
    /// Restores the full 1200 width that Load gives the list.
    /// </summary>
    public void CloseImagePreview()
    {
        ImagePreviewContainer.Clear();
        MainDirectorySection.Width = 1200;
    }

    /// <summary>
    /// Pass updateStacks false when moving through history, so Previous and Next can shift entries
    /// themselves without the stacks being cleared.
    /// </summary>
    public void Search(string path, bool updateStacks = true)
    {
        // Clears the query so the new listing is not narrowed by text typed for the previous
        // folder.
        SearchBar.Text = "";
        MainDirectorySection.ScrollToStart(false, false);
        if (updateStacks)
        {
            NextStack.Clear();
            PreviousStack.Push(CurrentDirectory);
        }

        // A null path becomes "", which selects the drive listing below. Path.GetDirectoryName
        // returns null for a root such as "C:\", so Backspace at a root ends up here.
        if (path == null) path = "";
        CurrentDirectory = path;

        TopBar.UpdateUrl(path, false);
        // Lets each quick-access button compare its own path with the new directory.
        LeftPanel.Where(s => s is QuickAccessButton).ForEach(s => ((QuickAccessButton)s).UpdateStatus(path));
        MainDirectorySection.Clear();
        // Captured by value for this search's callbacks. The shared field is compared against it
        // later.
        int version = ++searchVersion;

        if (!string.IsNullOrEmpty(path))
        {
            Task.Run(() =>
            {
                // Folder contents are read off the update thread, so a slow or large directory
                // does not block rendering.
                FolderFile[] files = FolderFile.GetFolderContent(path);
                int offset = 0;
                int id = 0;
                foreach (var s in files.Where(s => s is Folder))
                {
                    Folder fold = (Folder)s;
                    // Each row is added in its own scheduled callback. All callbacks share the
                    // captured offset and id locals, and these only advance inside the callback.
                    // Callbacks run in scheduling order, so folders get IDs 0..n−1, files continue
                    // from n, and rows skipped as stale do not consume an ID.
                    Schedule(() =>
                    {
                        // Without this check, rows from an older, slower load would be appended to
                        // the list after a newer Search had cleared it.
                        if (version != searchVersion) return;
                        MainDirectorySection.Add(new FolderSprite(fold)
                        {
                            Y = offset,
                            Picker = this,
                            ID = id
                        });
                        offset += 45;
                        id++;
                    });
                }

                foreach (var s in files.Where(s => s is File))
                {
                    File file = (File)s;
                    Schedule(() =>
                    {
                        if (version != searchVersion) return;
                        MainDirectorySection.Add(new FileSprite(file)
                        {
                            Y = offset,
                            Picker = this,
                            ID = id
                        });
                        offset += 45;
                        id++;
                    });
                }

                // Scheduled after every row callback, so it runs once all rows exist. It applies
                // the type toggle and resets Y to 45-unit steps.
                Schedule(() => { if (version == searchVersion) Filter(""); });
            });
        }
        else
        {
            // The drive list is built synchronously on the calling thread, with rows 120 apart:
            // 100 of height plus a 20 gap.
            int offset = 0;
            foreach (var drive in DriveInfo.GetDrives().OrderBy(s => s.Name))
            {
                // Only RAM, fixed, network and removable drives get their own icon. Every other
                // type shows a question mark.
                IconUsage icon = drive.DriveType switch
                {
                    DriveType.Ram => FontAwesome.Solid.Memory,
                    DriveType.Fixed => FontAwesome.Solid.Hdd,
                    DriveType.Network => FontAwesome.Solid.NetworkWired,
                    DriveType.Removable => FontAwesome.Brands.Usb,
                    DriveType.Unknown => FontAwesome.Solid.QuestionCircle,
                    DriveType.NoRootDirectory => FontAwesome.Solid.QuestionCircle,
                    DriveType.CDRom => FontAwesome.Solid.QuestionCircle,
                    _ => FontAwesome.Solid.QuestionCircle
                };

                // Drives that are not ready, such as empty removable media, are skipped. DriveInfo
                // size properties throw IOException on them.
                if (drive.IsReady)
                {
                    Colour4 col;
                    // Used fraction = (total − free) / total, cast to float to avoid integer
                    // division of the longs. Example: 500 GB total with 100 GB free gives 0.8,
                    // which is over 0.7 but not 0.9, so the colour is Secondary.
                    if (((float)(drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize) > 0.9)
                    {
                        col = Colour4.Red;
                    }
                    else if (((float)(drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize) > 0.7)
                    {
                        col = GameColors.Secondary;
                    }
                    else
                    {
                        col = Colour4.LimeGreen;
                    }

                    Box bgBox;
                    // Each drive row stacks a base box, a tinted box whose relative width is the
                    // used fraction (a fill bar), the label and name, the icon, and "used / total"
                    // text on the right.
                    var d = new FlexContainer
                    {
                        Y = offset,
                        RelativeSizeAxes = Axes.X,
                        Height = 100,
                        Masking = true,
                        CornerRadius = 15,
                        Children =
                        [
                            new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Colour = GameColors.Foreground1,
                                Depth = 1
                            },
                            bgBox = new Box
                            {
                                RelativeSizeAxes = Axes.Both,
                                Width = ((float)(drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize),
                                Colour = col,
                                Alpha = .1f,
                                Depth = 0
                            },
                            new SpriteText
                            {
                                Text = string.IsNullOrEmpty(drive.VolumeLabel) ? "Local Drive" : drive.VolumeLabel,
                                Font = new FontUsage("Varela", 40),
                                Anchor = Anchor.CentreLeft,
                                Origin = Anchor.BottomLeft,
                                X = 120,
                                Y = 10
                            },
                            new SpriteIcon
                            {
                                Icon = icon,
                                Size = new Vector2(50),
                                Anchor = Anchor.CentreLeft,
                                Origin = Anchor.CentreLeft,
                                Depth = -1,
                                X = 50
                            },
                            new SpriteText
                            {
                                Text = drive.Name,
                                Font = new FontUsage("Varela", 30),
                                Anchor = Anchor.CentreLeft,
                                Origin = Anchor.TopLeft,
                                X = 120,
                                Y = 10,
                                Alpha = .5f
                            },
                            new SpriteText
                            {
                                Text = $"{IOUtils.GetSizeSuffix(drive.TotalSize - drive.AvailableFreeSpace, 1)} / {IOUtils.GetSizeSuffix(drive.TotalSize, 1)}",
                                Anchor = Anchor.CentreRight,
                                Origin = Anchor.CentreRight,
                                Font = new FontUsage("Varela", 30),
                                X = -50,
                                Alpha = 1,
                            }
                        ]
                    };


                    // Hovering brightens only the usage bar, from 0.1 to 0.3 alpha.
                    d.OnHoverEvent += _ => { bgBox.FadeTo(.3f, 100); };
                    d.OnHoverLostEvent += _ => { bgBox.FadeTo(.1f, 100); };
                    d.OnClickEvent += _ => { };
                    // A double click opens the drive root through a normal Search, so it is
                    // recorded in history. Each iteration captures its own drive variable.
                    d.OnDoubleClickEvent += _ => { Search(drive.RootDirectory.FullName); };
                    MainDirectorySection.Add(d);
                    offset += 120;
                }
            }
        }
    }

    /// <summary>
    /// Order matters here. CurrentDirectory gets its default before TopBar is built from it, and
    /// Search runs last because it uses TopBar, SearchBar, LeftPanel and MainDirectorySection.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        Width = 1500;
        Height = 950;
        Alpha = 0;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        FilePath = null;
        Masking = true;
        CornerRadius = 20;
        // Keeps a directory assigned by whoever created the picker, and falls back to the desktop
        // otherwise.
        CurrentDirectory ??= LastDirectory;

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });
        AddInternal(new Box
        {
            Height = 70,
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.X,
            Depth = .9f
        });
        AddInternal(new Box
        {
            Height = 70,
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.X,
            Depth = .9f,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre
        });
        AddInternal(new Box
        {
            Height = 70,
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.Y,
            Depth = .9f,
            X = 300,
            Width = 2
        });
        AddInternal(TopBar = new TopUrlBar(CurrentDirectory)
        {
            Height = 50,
            Y = 10,
            X = 100,
            Width = 1000,
            Depth = .7f
        });
        AddInternal(SearchBar = new NorlaRixUiTextBox
        {
            Height = 50,
            Y = 10,
            X = 1110,
            Width = 380,
            PlaceholderText = "Search in directory"
        });
        // Filters live on each edit of the search box.
        SearchBar.OnTextChanged += () => { Filter(SearchBar.Text); };
        AddInternal(FileSelectBar = new NorlaRixUiTextBox
        {
            Height = 50,
            Y = -10,
            X = -50,
            Width = 1100,
            PlaceholderText = $"Select {Type} file",
            Depth = -1,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre
        });
        // Pressing Enter in the bar runs SelectFile. With CommitOnFocusLost off, clicking
        // elsewhere such as on a row does not trigger a selection.
        FileSelectBar.OnCommit += (_, _) => { SelectFile(); };
        FileSelectBar.CommitOnFocusLost = false;
        AddInternal(new UIButton(
            "Select",
            new Vector2(-130, -10),
            new Vector2(115, 50),
            GameColors.Secondary,
            SelectFile,
            Anchor.BottomRight,
            Anchor.BottomRight
        )
        {
            Depth = -1,
            SFontSize = 30
        });
        AddInternal(new UIButton(
            "Cancel",
            new Vector2(-5, -10),
            new Vector2(115, 50),
            GameColors.Primary,
            CloseWithoutSelect,
            Anchor.BottomRight,
            Anchor.BottomRight
        )
        {
            Depth = -1,
            SFontSize = 30
        });
        ToggleSwitch tSwitch;
        AddInternal(tSwitch = new ToggleSwitch(GameColors.Secondary)
        {
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.CentreLeft,
            Y = -35,
            X = 5
        });
        // Starts on, to match TargetOnly's default of true.
        tSwitch.State = true;
        tSwitch.OnChange += () =>
        {
            TargetOnly = tSwitch.State;
            // The filter runs later through Schedule, after TargetOnly has been updated from the
            // switch.
            Schedule(() => { Filter(SearchBar.Text); });
        };
        AddInternal(new SpriteText
        {
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.CentreLeft,
            Y = -35,
            X = 50,
            Text = $"{Type} Only"
        });
        AddInternal(LeftPanel = new Container
        {
            Height = 810,
            Width = 300,
            X = 0,
            Y = 70,
            Depth = .8f,
            Masking = true,
            CornerRadius = 20,
            Padding = new MarginPadding(10)
        });

        // Quick-access buttons are stacked 45 apart (40 + 5), giving Y = 0, 45, 90 and so on.
        int offset = 0;
        int spacing = 40;
        int spacingSpace = 5;
        // An empty path makes Search show the drive list.
        LeftPanel.Add(new QuickAccessButton(PlatformStrings.ThisPc, FontAwesome.Solid.Hdd, "")
        {
            Y = offset,
            Picker = this
        });
        offset += spacing + spacingSpace;
        LeftPanel.Add(new QuickAccessButton(PlatformStrings.Desktop, FontAwesome.Solid.Desktop,
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
        {
            Y = offset,
            Picker = this
        });
        offset += spacing + spacingSpace;
        LeftPanel.Add(new QuickAccessButton(PlatformStrings.User, FontAwesome.Solid.User,
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
        {
            Y = offset,
            Picker = this
        });
        offset += spacing + spacingSpace;
        LeftPanel.Add(new QuickAccessButton(PlatformStrings.Pictures, FontAwesome.Solid.Image,
            Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
        {
            Y = offset,
            Picker = this
        });
        offset += spacing + spacingSpace;
        LeftPanel.Add(new QuickAccessButton(PlatformStrings.MyMusic, FontAwesome.Solid.Music,
            Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
        {
            Y = offset,
            Picker = this
        });
        offset += spacing + spacingSpace;
        LeftPanel.Add(new QuickAccessButton(GlobalStrings.GameTitle, FontAwesome.Solid.Gamepad,
            PlatformProvider.GamePath)
        {
            Y = offset,
            Picker = this
        });

        // The current-map shortcut appears only when the editor screen is active, and it uses the
        // loaded set's folder.
        if (GameBase.ScreenManager.CurrentScreen is Screens.Editor)
        {
            offset += spacing + spacingSpace;
            LeftPanel.Add(new QuickAccessButton(PlatformStrings.CurrentMap, FontAwesome.Solid.Folder,
                MapManager.CurrentSet.SetPath)
            {
                Y = offset,
                Picker = this
            });
        }

        // Placed at X 300, right of the 300-wide left panel, so 300 + 1200 fills the 1500 width.
        // ShowImagePreview narrows it to free the right edge.
        AddInternal(MainDirectorySection = new ScrollableSection(Direction.Vertical)
        {
            Height = 810,
            Width = 1200,
            X = 300,
            Y = 70,
            Depth = .8f,
            Masking = true,
            CornerRadius = 20,
            Padding = new MarginPadding(10)
        });
        AddInternal(ImagePreviewContainer = new Container
        {
            Size = new Vector2(280),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -10
        });
        AddInternal(new ClickableText
        {
            Text = "<",
            Font = new FontUsage("Varela", 50),
            X = 15,
            Y = 10,
            OnClickEvents = Previous
        });
        AddInternal(new ClickableText
        {
            Text = ">",
            Font = new FontUsage("Varela", 50),
            X = 55,
            Y = 10,
            OnClickEvents = Next
        });
        // The first listing does not check searchVersion's initial value. The picker then pops in
        // from half scale with an elastic ease.
        Search(CurrentDirectory);
        this.FadeIn(200, Easing.Out);
        Scale = new Vector2(.5f);
        this.ScaleTo(1, 400, Easing.OutElastic);
    }

    /// <summary>
    /// Example: current "C:\B" with "C:\A" on PreviousStack. Afterwards NextStack holds "C:\B" and
    /// the view shows "C:\A", with the stacks left as they are.
    /// </summary>
    private void Previous()
    {
        if (PreviousStack.Count <= 0) return;
        var dir = PreviousStack.Pop();
        NextStack.Push(CurrentDirectory);
        Search(dir, false);
    }

    /// <summary>
    /// Mirror of Previous: pops from NextStack and pushes the current directory onto PreviousStack.
    /// </summary>
    private void Next()
    {
        if (NextStack.Count <= 0) return;
        var dir = NextStack.Pop();
        PreviousStack.Push(CurrentDirectory);
        Search(dir, false);
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        switch (e.Key)
        {
            case Key.Up:
            case Key.Down:
            case Key.Tab:
            {
                // Despite the name, goBackward is true for Down and Tab, and then focus moves to
                // the visible row with the next higher ID. Up moves to the lower one.
                bool goBackward = e.Key != Key.Up;

                var focus = GetContainingInputManager().FocusedDrawable;

                if (focus is IDirectoryElement directoryElement)
                {
                    // Only rows left visible by Filter (Alpha above 0) take part, in ID order, so
                    // navigation follows the on-screen order.
                    var visibleRows =
                        MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0)
                            .OrderBy(s => ((IDirectoryElement)s).ID)
                            .ToArray();

                    var index = visibleRows.IndexOf(
                        MainDirectorySection.Where(s => ((IDirectoryElement)s).ID == directoryElement.ID).First());

                    if (goBackward)
                    {
                        if (visibleRows.Length - 1 > index)
                        {
                            var newFocus = visibleRows[index + 1];
                            GetContainingInputManager().ChangeFocus(newFocus);

                            // ScrollContent.Y is zero or negative, so its absolute value is the
                            // scroll offset, and 810 is the section height. When the row falls
                            // outside that window, the scroll puts its bottom 790 from the top.
                            // Example: row Y 900 and height 40 scrolls to 150.
                            if (newFocus.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) || newFocus.Y + newFocus.Height > Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                            {
                                MainDirectorySection.ScrollTo(newFocus.Y + newFocus.Height - 790, false);
                            }
                        }
                    }
                    else
                    {
                        if (index > 0)
                        {
                            var newFocus = visibleRows[index - 1];
                            GetContainingInputManager().ChangeFocus(newFocus);

                            if (newFocus.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) || newFocus.Y + newFocus.Height > Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                            {
                                // Moving up scrolls the row itself into view when it is outside
                                // the window.
                                MainDirectorySection.ScrollTo(newFocus, false);
                            }
                        }
                    }
                }
                else
                {
                    var visibleRows =
                        MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0)
                            .OrderBy(s => ((IDirectoryElement)s).ID)
                            .ToArray();
                    // With no row focused, Down jumps to the last visible row, while Up and Tab
                    // jump to the first.
                    if (visibleRows.Length > 0)
                    {
                        if (goBackward && e.Key != Key.Tab)
                        {
                            GetContainingInputManager().ChangeFocus(visibleRows.Last());
                        }
                        else
                        {
                            GetContainingInputManager().ChangeFocus(visibleRows.First());
                        }
                    }
                }

                break;
            }
            case Key.Enter:
                // Enter selects only while a row holds focus. SelectFile then works from the file
                // bar's text.
                if (GetContainingInputManager().FocusedDrawable is IDirectoryElement) SelectFile();
                break;
            case Key.Left:
                Previous();
                break;
            case Key.Right:
                Next();
                break;
            case Key.Escape:
                CloseWithoutSelect();
                break;
            case Key.BackSpace:
                // Goes up one level. At a drive root GetDirectoryName returns null, which shows
                // the drive list.
                Search(System.IO.Path.GetDirectoryName(CurrentDirectory));
                break;
        }

        // Returns true for every key, so all key presses are handled here.
        return true;
    }

    /// <summary>
    /// The extra mouse buttons Button1 and Button2 act as back and forward. Every mouse press is
    /// reported as handled.
    /// </summary>
    protected override bool OnMouseDown(MouseDownEvent e)
    {
        switch (e.Button)
        {
            case osuTK.Input.MouseButton.Button1:
                Previous();
                break;
            case osuTK.Input.MouseButton.Button2:
                Next();
                break;
        }

        return true;
    }
}
