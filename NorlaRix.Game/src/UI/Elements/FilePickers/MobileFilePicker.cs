/*
 * Shows a modal panel for browsing the file system and picking a file, with a path bar,
 * quick-access folders on the left and a scrolling list of folder and file rows. Load builds the
 * layout and runs the first Search. Search lists a directory on a background task, then schedules
 * the rows onto the update thread and finishes with a Filter pass that hides rows and packs the
 * rest into 45-pixel slots ordered by ID. Back and forward history lives in two stacks that
 * Search, Previous and Next keep in step. Keys and mouse buttons drive focus, history and closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces.FilePickers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.IO;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.FilePickers.Modules;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osuTK;
using osuTK.Input;
using Image = SixLabors.ImageSharp.Image;
using File = System.IO.File;

namespace NorlaRix.Game.UI.Elements.FilePickers;

public class MobileFilePicker : Container, IFilePicker
{
    public string FilePath { get; set; }
    public string Type { get; init; } = "";
    public bool IsOpen { get; private set; } = true;
    public bool TargetOnly { get; private set; } = true;
    public string[] Filters { get; set; } = ["*"];
    /// <summary>
    /// Read once, when the type is first used. Load falls back to it only when no CurrentDirectory
    /// was set before loading.
    /// </summary>
    public static string LastDirectory { get; } = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    
    public string CurrentDirectory { get; set; }

    /// <summary>
    /// Counter bumped by every Search. Scheduled row additions compare their captured copy against
    /// it, so rows from a listing that a newer Search replaced are dropped.
    /// </summary>
    private int searchVersion;

    protected ScrollableSection MainDirectorySection { get; set; }
    protected Container LeftPanel { get; set; }
    
    /// <summary>
    /// Back history. Previous pops from it and pushes the current directory onto NextStack; a
    /// normal Search clears NextStack and pushes here.
    /// </summary>
    protected Stack<string> PreviousStack { get; set; } = new();
    protected Stack<string> NextStack { get; set; } = new();

    protected TopUrlBar TopBar { get; set; }
    
    protected Container ImagePreviewContainer { get; set; }
    
    [Resolved]
    private GameHost GameHost { get; set; }
    
    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }

    public MobileFilePicker()
    {
        // A negative depth draws the picker in front of siblings that have a higher depth.
        Depth = -0.999f;
    }
    
    public NorlaRixUiTextBox FileSelectBar { get; set; }

    public void SelectFile()
    {
        
    }

    public void CloseWithoutSelect()
    {
        this.FadeOut(200);
        IsOpen = false;
        this.ScaleTo(0.7f, 200, Easing.In);
    }

    /// <summary>
    /// Narrows the list from 1200 to 900 so the 280-wide preview box at the right edge has room,
    /// then loads the image off the update thread.
    /// </summary>
    public void ShowImagePreview(string url)
    {
        MainDirectorySection.Width = 900;
        ImagePreviewContainer.Clear();
        Task.Run(() =>
        {
            try
            {
                var s = new MemoryStream();
                File.OpenRead(url).CopyTo(s);
                // CopyTo leaves the stream at its end, so it is rewound before Texture.FromStream
                // reads it.
                s.Seek(0, SeekOrigin.Begin);
                Texture texture = Texture.FromStream(GameHost.Renderer, s);
                var sprite = new Sprite
                {
                    Texture = texture,
                    Size = Vector2.One,
                    FillMode = FillMode.Fit,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    RelativeSizeAxes = Axes.Both
                };
                // Drawables must join the tree on the update thread, so the sprite built on the
                // background task is handed over through Schedule.
                Schedule(() => ImagePreviewContainer.Add(sprite));
            }
            catch(Exception e)
            {
                Logger.Error(e, "Error loading image preview");
                // If opening or decoding the file throws, the error is logged and the list is
                // widened to 1100 instead of showing a preview.
                MainDirectorySection.Width = 1100;
            }
        });
    }

    /// <summary>
    /// Shows or hides every row and packs the visible ones by ID order into 45-pixel slots. For
    /// example, with IDs 0 to 3 and ID 1 hidden, rows 0, 2 and 3 land at Y 0, 45 and 90. Hidden
    /// rows get Alpha 0 and keep their old Y. OnKeyDown relies on that Alpha to skip them.
    /// </summary>
    public void Filter(string filter)
    {
        // Targeting Filters
        int index = 0;
        // In type-restricted mode, folders always stay visible. A file stays visible only if
        // Filters holds "*" or exactly its Extension.
        if (TargetOnly)
        {
            if (String.IsNullOrEmpty(filter))
            {
                foreach (IDirectoryElement dr in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                {
                    if (dr.FileFolder is Folder || Filters.Contains("*") ||
                        Filters.Contains(((NorlaRix.Game.Models.IO.File)dr.FileFolder).Extension))
                    {
                        ((Drawable)dr).Alpha = 1;
                        ((Drawable)dr).Y = index * 45;
                        index++;
                    }
                    else
                    {
                        ((Drawable)dr).Alpha = 0;
                    }
                }
            }
            else
            {
                foreach (IDirectoryElement dr in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                {
                    // Name matching is a case-insensitive substring test; a row must pass both the
                    // text and the type rule to stay visible.
                    if (dr.Name.ToLower().Contains(filter.ToLower()))
                    {
                        if (dr.FileFolder is Folder || Filters.Contains("*") ||
                            Filters.Contains(((NorlaRix.Game.Models.IO.File)dr.FileFolder).Extension))
                        {
                            ((Drawable)dr).Alpha = 1;
                            ((Drawable)dr).Y = index * 45;
                            index++;
                            continue;
                        }
                    }

                    ((Drawable)dr).Alpha = 0;
                }
            }
            return;
        }
        // Without type restriction, only the text filter applies, and an empty filter shows every
        // row.
        if (String.IsNullOrEmpty(filter))
        {
            foreach (IDirectoryElement dr in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
            {
                ((Drawable)dr).Alpha = 1;
                ((Drawable)dr).Y = index * 45;
                index++;
            }
        }
        else
        {
            foreach (IDirectoryElement dr in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
            {
                if (dr.Name.ToLower().Contains(filter.ToLower()))
                {
                    ((Drawable)dr).Alpha = 1;
                    ((Drawable)dr).Y = index * 45;
                    index++;
                }
                else
                {
                    ((Drawable)dr).Alpha = 0;
                }
            }
        }
    }

    public void CloseImagePreview()
    {
        ImagePreviewContainer.Clear();
        // Returns the list to the full 1200 width set in Load.
        MainDirectorySection.Width = 1200;
    }

    /// <summary>
    /// Shows the contents of path. When updateStacks is true, the move is recorded as new history,
    /// which wipes any forward entries. Previous and Next pass false so their own stack moves are
    /// not undone.
    /// </summary>
    public void Search(string path, bool updateStacks = true)
    {
        // Jumps to the top without animation, so the new listing does not open at the old scroll
        // offset.
        MainDirectorySection.ScrollToStart(false, false);
        if (updateStacks)
        {
            NextStack.Clear();
            PreviousStack.Push(CurrentDirectory);
        }
        
        // Path.GetDirectoryName returns null for a root path, so Backspace at a root lands here
        // and shows "/".
        if (path == null) path = "/";
        CurrentDirectory = path;
        TopBar.UpdateUrl(path, false);

        // Lets each quick-access button react to the new path.
        LeftPanel
            .Where(s => s is QuickAccessButton)
            .ForEach(s => ((QuickAccessButton)s).UpdateStatus(path));
        
        // Old rows are removed at once. New ones arrive later through scheduled callbacks.
        MainDirectorySection.Clear();
        int version = ++searchVersion;
        // The directory is read on a background task. offset and i are captured by the closures
        // and changed only inside scheduled callbacks, which run in order on the update thread.
        Task.Run(() =>
        {
            var folders = FolderFile.GetFolderContent(path);
            int offset = 0;
            int i = 0;
            // Folders are queued before files, so they get the lower IDs. For example, two folders
            // and one file get IDs 0, 1, 2 at Y 0, 45, 90.
            foreach (var folderFile in folders.Where(s => s is Folder))
            {
                var fold = ((Folder)folderFile);
                Schedule(() =>
                {
                    // A stale callback returns before touching offset or i, so it adds no row.
                    if (version != searchVersion) return;
                    MainDirectorySection.Add(new FolderSprite(fold)
                    {
                        Y = offset,  Picker = this, ID = i
                    });

                    offset += 45;
                    i++;
                });
            }

            foreach (var folderFile in folders.Where(s => s is NorlaRix.Game.Models.IO.File))
            {
                var file = ((NorlaRix.Game.Models.IO.File)folderFile);
                Schedule(() =>
                {
                    if (version != searchVersion) return;
                    MainDirectorySection.Add(new FileSprite(file)
                    {
                        Y = offset,  Picker = this, ID = i
                    });

                    offset += 45;
                    i++;
                });
            }
            
            // Queued after every add, so it runs once all rows exist and re-lays them out with no
            // text filter.
            Schedule(() => Filter(""));
        });
    }
    
    [BackgroundDependencyLoader]
    private void Load()
    {
        // The panel is 1500 by 950. Top and bottom bars of 70 leave 810 for the side panel and
        // list, and the 300-wide left panel leaves 1200 for the list.
        Width = 1500;
        Height = 950;
        Alpha = 0;
        Anchor = Origin = Anchor.Centre;
        
        // Clears any path held from an earlier opening.
        FilePath = null;
        Masking = true;
        CornerRadius = 20;
        // A directory set by the caller before loading wins over the default.
        CurrentDirectory ??= LastDirectory;
        
        
        // Depth sets the stacking: background 1 at the back, bars 0.9, panels 0.8, path bar 0.7,
        // buttons -1 in front.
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
            Depth = 0.9f
        });

        AddInternal(new Box
        {
            Height = 70,
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.X,
            Depth = 0.9f,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.BottomCentre
        });
        
        AddInternal(new Box
        {
            Height = 70,
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.Y,
            Depth = 0.9f,
            X = 300,
            Width = 2
        });

        AddInternal(TopBar = new TopUrlBar(CurrentDirectory)
        {
            Height = 50,
            Y = 10,
            X = 100,
            Width = 1000,
            Depth = 0.7f
        });
        
        AddInternal(new UIButton("Select", new Vector2(-130, -10), new Vector2(115, 50), GameColors.Secondary, SelectFile, Anchor.BottomRight, Anchor.BottomRight)
        {
            Depth = -1,
            SFontSize = 30
        });

        AddInternal(new UIButton("Cancel", new Vector2(-5, -10), new Vector2(115, 50), GameColors.Primary, CloseWithoutSelect, Anchor.BottomRight, Anchor.BottomRight)
        {
            Depth = -1,
            SFontSize = 30
        });
        
        var tSwitch = new ToggleSwitch(GameColors.Secondary)
        {
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.CentreLeft,
            Y = -35,
            X = 5
        };
        AddInternal(tSwitch);
        // Matches the toggle to TargetOnly's initial true. Later changes only update TargetOnly,
        // which takes effect at the next Filter call.
        tSwitch.State = true;
        tSwitch.OnChange += () =>
        {
            TargetOnly = tSwitch.State;
        };
        
        // Type is read once here, so it must be set in the initializer; it is init-only.
        AddInternal(new SpriteText
        {
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.CentreLeft,
            Y = -35,
            X = 50,
            Text = $"{Type} Only"
        });
        
        // Quick access
        AddInternal(LeftPanel = new Container
        {
            Height = 810,
            Width = 300,
            X = 0,
            Y = 70,
            Depth = 0.8f,
            Masking = true,
            CornerRadius = 20,
            Padding = new MarginPadding(10)
        });

        // Buttons are 70 high and placed 75 apart, leaving a 5-pixel gap.
        int y = 0;
        LeftPanel.Add(new QuickAccessButton("Pictures", FontAwesome.Solid.Image, System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
        {
            Y = y,
            Picker = this,
            Height = 70
        });
        
        y += 75;
        
        LeftPanel.Add(new QuickAccessButton("Music", FontAwesome.Solid.Music, System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
        {
            Y = y,
            Picker = this,
            Height = 70
        });
        
        y += 75;
        
        LeftPanel.Add(new QuickAccessButton("NorlaRix", FontAwesome.Solid.Gamepad, PlatformProvider.GamePath)
        {
            Y = y,
            Height = 70,
            Picker = this
        });
        
        AddInternal(MainDirectorySection = new ScrollableSection(Direction.Vertical)
        {
            Height = 810,
            Width = 1200,
            X = 300,
            Y = 70,
            Depth = 0.8f,
            Masking = true,
            CornerRadius = 20,
            Padding = new MarginPadding(10)
        });

        // The 280-square box sits 10 in from the right edge. The list narrowed to 900 by
        // ShowImagePreview then ends at X 1200, leaving it the last 300 pixels.
        AddInternal(ImagePreviewContainer = new Container
        {
            Size = new Vector2(280),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -10
        });
        
        // At this point CurrentDirectory already equals the path, so the first entry pushed onto
        // PreviousStack is the starting directory itself.
        Search(CurrentDirectory);
        
        // Starts from Alpha 0 and half scale, then fades in and springs to full size.
        this.FadeIn(200, Easing.Out);
        Scale = new Vector2(0.5f);
        this.ScaleTo(1, 400, Easing.OutElastic);
    }

    /// <summary>
    /// Goes back one step and moves the current directory onto the forward stack; does nothing with
    /// no history.
    /// </summary>
    private void Previous()
    {
        if (PreviousStack.Count <= 0) return;
        var l = PreviousStack.Pop();
        NextStack.Push(CurrentDirectory);
        Search(l, false);
    }
    
    /// <summary>
    /// Mirrors Previous: moves forward one step and pushes the current directory onto the back
    /// stack.
    /// </summary>
    private void Next()
    {
        if (NextStack.Count <= 0) return;
        var l = NextStack.Pop();
        PreviousStack.Push(CurrentDirectory);
        Search(l, false);
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        switch (e.Key)
        {
            case Key.Up or Key.Down or Key.Tab:
                // Down and Tab both count as moving forward; only Up moves backward.
                var direction = e.Key != Key.Up;
                var focusedDrawable = GetContainingInputManager().FocusedDrawable;
                if (focusedDrawable is IDirectoryElement focused)
                {
                    // If a folder element is focused
                    var items = MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0).OrderBy(s => ((IDirectoryElement)s).ID).ToArray();
                    // Visible rows sorted by ID give the order. The focused row is found again by
                    // its ID so its place in that order is known.
                    var index = items.IndexOf(MainDirectorySection.First(s => ((IDirectoryElement)s).ID == focused.ID));
                    if (direction)
                    {
                        if (items.Length - 1 > index)
                        {
                            var item = items[index + 1];
                            GetContainingInputManager().ChangeFocus(item);
                            // The visible window runs from the absolute scroll offset to that
                            // offset plus the list height of 810. The scroll check fires when the
                            // item lies even partly outside it.
                            if (item.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) || item.Y+item.Height > Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                            {
                                // Scrolls so the item's bottom sits 20 pixels inside the view's
                                // bottom edge. For example, an item at Y 900 with height 40 gives
                                // a scroll of 900 + 40 - 810 + 20 = 150.
                                MainDirectorySection.ScrollTo(item.Y+item.Height-810+20);
                            }
                        }
                    }
                    else
                    {
                        if (index > 0)
                        {
                            var item = items[index - 1];
                            GetContainingInputManager().ChangeFocus(item);
                            if (item.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) || item.Y+item.Height > Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                            {
                                MainDirectorySection.ScrollTo(item);
                            }
                        }
                    }
                }
                else
                {
                    // If there is nothing focused
                    var items = MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0).OrderBy(s => ((IDirectoryElement)s).ID).ToArray();
                    // With nothing focused, Down picks the last visible row, and Up or Tab picks
                    // the first.
                    if (items.Length > 0)
                    {
                        if (direction && e.Key != Key.Tab)
                        {
                            GetContainingInputManager().ChangeFocus(items.Last());
                        }
                        else
                        {
                            GetContainingInputManager().ChangeFocus(items.First());
                        }
                    }
                    
                }
                
                break;
            case Key.Enter:
                // Enter triggers selection only while a directory row has focus.
                if (GetContainingInputManager().FocusedDrawable is IDirectoryElement)
                {
                    SelectFile();
                }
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
                // Goes to the parent directory as a normal history step, so it can be undone with
                // Left.
                Search(Path.GetDirectoryName(CurrentDirectory), true);
                break;
        }

        // Returns true for every key, so each key press is marked handled here.
        return true;
    }

    protected override bool OnMouseDown(MouseDownEvent e)
    {
        switch (e.Button)
        {
            // Button1 steps back through history and Button2 steps forward. Every mouse-down is
            // marked handled, whatever the button.
            case MouseButton.Button1:
                Previous();
                break;
            case MouseButton.Button2:
                Next();
                break;
        }

        return true;
    }
}
