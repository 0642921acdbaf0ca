/*
 * Shows a modal panel for browsing the file system and picking one file. Search lists a directory
 * on a background task and adds one row per entry to MainDirectorySection through Schedule, and a
 * version counter drops rows from listings that have been replaced. Filter then shows or hides
 * rows and stacks the visible ones 45 units apart. Back and forward history live in PreviousStack
 * and NextStack. A pick ends with FilePath set and IsOpen false. Load builds every child that
 * Search and Filter use, so it must run before either of them.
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
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.FilePickers.Modules;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osuTK;
using osuTK.Input;
using File = NorlaRix.Game.Models.IO.File;

namespace NorlaRix.Game.UI.Elements.FilePickers
{
    public class UnixFilePicker : Container, IFilePicker
    {
        [Resolved]
        private GameHost GameHost { get; set; } = null!;
        [Resolved]
        private GameBase GameBase { get; set; } = null!;
        
        [Resolved]
        private OverlayManager Overlays { get; set; } = null!;
        [Resolved]
        private IPlatformProvider PlatformProvider { get; set; } = null!;
        [Resolved]
        private MapManager MapManager { get; set; } = null!;

        public static string LastDirectory { get; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        public string Type { get; init; } = "";
        public bool IsOpen { get; private set; } = true;
        
        public string? FilePath { get; set; }

        protected ScrollableSection MainDirectorySection { get; set; } = null!;

        protected Container LeftPanel { get; set; } = null!;

        protected TopUrlBar TopBar { get; set; } = null!;
        protected NorlaRixUiTextBox SearchBar { get; set; } = null!;

        protected Container ImagePreviewContainer { get; set; } = null!;

        protected Stack<string?> PreviousStack { get; set; } = [];
        protected Stack<string?> NextStack { get; set; } = [];
        public bool TargetOnly { get; private set; } = true;

        public string[] Filters { get; set; } = ["*"];

        public UnixFilePicker()
        {
            // A negative depth draws the picker in front of siblings with a higher depth.
            Depth = -0.999f;
        }
        
        public string? CurrentDirectory { get; set; }

        /// <summary>
        /// Incremented by each Search; scheduled row additions compare against it to detect that a
        /// newer listing has started.
        /// </summary>
        private int searchVersion;

        public NorlaRixUiTextBox FileSelectBar { get; set; } = null!;

        /// <summary>
        /// Tries the text as a path relative to CurrentDirectory first, then as it stands, and
        /// files before folders. For example, with CurrentDirectory "/home/a" and text "b.png", the
        /// first check tests "/home/a/b.png". An absolute text such as "/etc/hosts" also passes
        /// that first check, because Path.Combine returns the second argument when it is rooted.
        /// </summary>
        public void SelectFile()
        {
            if (System.IO.File.Exists(Path.Combine(CurrentDirectory!, FileSelectBar.Text)))
            {
                // A found file ends the pick: FilePath holds the full path and IsOpen turns false.
                FilePath = Path.Combine(CurrentDirectory!, FileSelectBar.Text);
                this.FadeOut(200, Easing.None);
                IsOpen = false;
            }
            else if (System.IO.File.Exists(FileSelectBar.Text))
            {
                FilePath = FileSelectBar.Text;
                this.FadeOut(200, Easing.None);
                IsOpen = false;
            }
            else if (Directory.Exists(Path.Combine(CurrentDirectory!, FileSelectBar.Text)))
            {
                // A folder does not end the pick; it navigates there, so the previous directory is
                // pushed onto the back history.
                Search(Path.Combine(CurrentDirectory!, FileSelectBar.Text));
            }
            else if (Directory.Exists(FileSelectBar.Text))
            {
                Search(FileSelectBar.Text);
            }
            else
            {
                // The error alert stays for 5000 ms, and the picker stays open.
                Overlays.ShowAlert(PlatformStrings.FileNotFoundError, 5000, NotificationType.Error);
            }
        }

        /// <summary>
        /// Closes the panel without touching FilePath, so it keeps whatever value it had. Load
        /// resets it to null.
        /// </summary>
        public void CloseWithoutSelect()
        {
            this.FadeOut(200, Easing.None);
            IsOpen = false;
            this.ScaleTo(0.7f, 200, Easing.In);
        }

        /// <summary>
        /// Shrinks the listing from 1200 to 900 wide so that it ends at X 1200. This leaves room
        /// for the 280-wide preview anchored 10 units from the right edge, which spans X 1210 to
        /// 1490 of the 1500-wide panel.
        /// </summary>
        public void ShowImagePreview(string url)
        {
            MainDirectorySection.Width = 900;
            // Removes any earlier preview before the new image loads.
            ImagePreviewContainer.Clear();
            Task.Run(() =>
            {
                try
                {
                    // The file is copied into memory so the file handle closes before decoding.
                    Stream rStream = new MemoryStream();
                    using (var fileStream = System.IO.File.OpenRead(url))
                        fileStream.CopyTo(rStream);
                    // Rewinds the copy; without this, the texture would read from the end of the
                    // stream and find no data.
                    rStream.Seek(0, SeekOrigin.Begin);
                    Texture texture = Texture.FromStream(GameHost.Renderer, rStream);
                    Sprite sprite = new Sprite
                    {
                        Texture = texture,
                        Size = Vector2.One,
                        FillMode = FillMode.Fit,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        RelativeSizeAxes = Axes.Both,
                    };
                    // The sprite is built off the update thread, but adding it to the hierarchy is
                    // scheduled onto the update thread.
                    Schedule(() =>
                    {
                        ImagePreviewContainer.Add(sprite);
                    });
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error loading image preview", LoggingTarget.Network);
                    // On a failed load the listing widens to 1100, not back to 1200.
                    MainDirectorySection.Width = 1100;
                }
            });
        }

        /// <summary>
        /// Walks the rows in ID order, which is the order Search created them. Each visible row is
        /// placed at y * 45, and y counts only visible rows, so hidden rows leave no gaps. For
        /// example, with rows ID 0, 1 and 2 where ID 1 is hidden, ID 0 sits at Y 0 and ID 2 sits at
        /// Y 45.
        /// </summary>
        public void Filter(string filter)
        {
            var y = 0;
            // In TargetOnly mode, folders are always kept. Files are kept if Filters holds "*" or
            // holds their exact extension.
            if (TargetOnly)
            {
                if (string.IsNullOrEmpty(filter))
                {
                    foreach (var s in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                    {
                        var fs = ((IDirectoryElement)s).FileFolder;
                        
                        if (fs is Folder || Filters.Contains("*") || Filters.Contains(((File)fs).Extension))
                        {
                            s.Alpha = 1;
                            s.Y = y * 45;
                            y++;
                        }
                        else
                        {
                            s.Alpha = 0;
                        }
                    }
                }
                else
                {
                    foreach (var s in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                    {
                        // The name match is a case-insensitive substring test. Rows that fail
                        // either the name test or the type test fall through to the hiding line
                        // below.
                        if (((IDirectoryElement)s).Name.ToLower().Contains(filter.ToLower()))
                        {
                            var fs = ((IDirectoryElement)s).FileFolder;
                            if (fs is Folder || Filters.Contains("*") || Filters.Contains(((File)fs).Extension))
                            {
                                s.Alpha = 1;
                                s.Y = y * 45;
                                y++;
                                continue;
                            }
                        }
                        s.Alpha = 0;
                    }
                }
            }
            else
            {
                // When TargetOnly is off, only the name matters, and an empty filter shows every
                // row.
                if (string.IsNullOrEmpty(filter))
                {
                    foreach (var s in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                    {
                        s.Alpha = 1;
                        s.Y = y * 45;
                        y++;
                    }
                }
                else
                {
                    foreach (var s in MainDirectorySection.OrderBy(s => ((IDirectoryElement)s).ID))
                    {
                        if (((IDirectoryElement)s).Name.ToLower().Contains(filter.ToLower()))
                        {
                            s.Alpha = 1;
                            s.Y = y * 45;
                            y++;

                            continue;
                        }

                        s.Alpha = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the full 1200 width, so the listing again reaches the right edge at X 1200 +
        /// 300 = 1500.
        /// </summary>
        public void CloseImagePreview()
        {
            ImagePreviewContainer.Clear();
            MainDirectorySection.Width = 1200;
        }

        /// <summary>
        /// Passing updateStacks true records normal navigation: it clears the forward history and
        /// pushes the current directory onto the back history. Previous and Next pass false because
        /// they move entries between the stacks themselves.
        /// </summary>
        public void Search(string? path, bool updateStacks = true)
        {
            // Clears the search text so the new listing is not hidden by a name filter typed for
            // the old one.
            SearchBar.Text = "";
            MainDirectorySection.ScrollToStart(false);

            if (updateStacks)
            {
                NextStack.Clear();
                PreviousStack.Push(CurrentDirectory!);
            }

            // A null path, for example from Path.GetDirectoryName("/"), falls back to the root.
            path ??= "/";
            CurrentDirectory = path;
            TopBar.UpdateUrl(path, false);

            // Lets each quick access button update itself against the new path.
            LeftPanel.Where(s => s is QuickAccessButton).ForEach(s => ((QuickAccessButton)s).UpdateStatus(path));
            MainDirectorySection.Clear();
            // This listing's version is captured here; scheduled work compares it with
            // searchVersion and does nothing once a newer Search has run.
            var version = ++searchVersion;
            Task.Run(() =>
            {
                // Reading the directory runs on a background task so a large folder does not block
                // the UI thread.
                var items = FolderFile.GetFolderContent(path);
                // offset and i are shared by every scheduled closure below and only change on the
                // update thread. All folders come first, then files: with two folders and one
                // file, the IDs are 0, 1 and 2 and the Y values are 0, 45 and 90.
                var offset = 0;
                var i = 0;

                foreach (var folder in items.Where(s => s is Folder).Cast<Folder>())
                {
                    Schedule(() =>
                    {
                        if (version != searchVersion) return;
                        MainDirectorySection.Add(new FolderSprite(folder)
                        {
                            Y = offset,
                            Picker = this,
                            ID = i
                        });
                        offset += 45;
                        i++;
                    });
                }

                foreach (var file in items.Where(s => s is File).Cast<File>())
                {
                    Schedule(() =>
                    {
                        if (version != searchVersion) return;
                        MainDirectorySection.Add(new FileSprite(file)
                        {
                            Y = offset,
                            Picker = this,
                            ID = i
                        });
                        offset += 45;
                        i++;
                    });
                }
                
                // Scheduled after all row additions, so it runs once they are in place. It applies
                // the type filter and lays out the rows.
                Schedule(() =>
                {
                    Filter("");
                });
            });
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // The size 1500 by 950 is the frame that the fixed positions below are measured
            // against: a 70-high top bar, a 300-wide left panel, and a listing from X 300 to 1500.
            Width = 1500;
            Height = 950;
            Alpha = 0;
            Anchor = Anchor.Centre;
            Origin = Anchor.Centre;
            // Each opening starts with no selected file.
            FilePath = null;

            Masking = true;
            CornerRadius = 20;

            // A directory set by the caller before loading is kept; otherwise the picker opens at
            // LastDirectory.
            CurrentDirectory ??= LastDirectory;

            AddInternal(new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                    Depth = 1f,
                }
            );

            AddInternal(new Box
                {
                    Height = 70,
                    Colour = GameColors.Foreground1,
                    RelativeSizeAxes = Axes.X,
                    Depth = 0.9f
                }
            );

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
                }
            );

            AddInternal(TopBar = new TopUrlBar(CurrentDirectory)
                {
                    Height = 50,
                    Y = 10,
                    X = 100,
                    Width = 1000,
                    Depth = 0.7f,
                }
            );

            AddInternal(SearchBar = new NorlaRixUiTextBox
                {
                    Height = 50,
                    Y = 10,
                    X = 1110,
                    Width = 380,
                    PlaceholderText = PlatformStrings.SearchInDirectory,
                }
            );

            // Every keystroke in the search box filters the current rows again; the directory is
            // not listed again.
            SearchBar.OnTextChanged += (() => { Filter(SearchBar.Text); });

            AddInternal(FileSelectBar = new NorlaRixUiTextBox
                {
                    Height = 50,
                    Y = -10,
                    X = -50,
                    Width = 1100,
                    PlaceholderText = PlatformStrings.SelectFile(Type),
                    Depth = -1,
                    Anchor = Anchor.BottomCentre,
                    Origin = Anchor.BottomCentre
                }
            );

            // Only an explicit commit, such as pressing Enter, runs SelectFile, because losing
            // focus does not commit.
            FileSelectBar.OnCommit += (_, _) => { SelectFile(); };
            FileSelectBar.CommitOnFocusLost = false;

            AddInternal(new UIButton(PlatformStrings.Select, new Vector2(-130, -10),
                    new Vector2(115, 50), GameColors.Secondary , SelectFile,
                    Anchor.BottomRight,
                    Anchor.BottomRight) { SFontSize = 30, Depth = -1 }
            );

            AddInternal(new UIButton(GlobalStrings.Cancel, new Vector2(-5, -10),
                    new Vector2(115, 50), GameColors.Primary, CloseWithoutSelect,
                    Anchor.BottomRight,
                    Anchor.BottomRight) { SFontSize = 30, Depth = -1 }
            );

            var tSwitch = new ToggleSwitch(GameColors.Secondary)
            {
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.CentreLeft,
                Y = -35,
                X = 5,
            };

            AddInternal(tSwitch);

            // The switch is set before OnChange is attached, so this starting value does not
            // trigger a filter pass. It matches the default TargetOnly value of true.
            tSwitch.State = true;

            tSwitch.OnChange += () =>
            {
                TargetOnly = tSwitch.State;
                // Filtering is scheduled so that it runs on the update thread after the switch has
                // changed.
                Schedule(() => {Filter(SearchBar.Text); });
            };
            
            AddInternal(new SpriteText
            {
                Font = new FontUsage("Varela", 20),
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.CentreLeft,
                Y = -35,
                X = 50,
                Text = PlatformStrings.TargetOnly(Type)
            });

            AddInternal(LeftPanel = new Container
            {
                Height = 810,
                Width = 300,
                X = 0,
                Y = 70,
                Depth = 0.8f,

                Masking = true,
                CornerRadius = 20,
                Padding = new MarginPadding(10),
            });

            // Quick access buttons are spaced height + padding = 45 apart: Y 0, 45, 90, 135, 180,
            // 225, and 270 for the extra map entry.
            var offset = 0;
            var height = 40;
            var padding = 5;

            LeftPanel.Add(new QuickAccessButton(PlatformStrings.ThisPc, FontAwesome.Solid.Hdd, "/")
                {
                    Y = offset,
                    Picker = this
                }
            );
            offset += height + padding;

            LeftPanel.Add(new QuickAccessButton(PlatformStrings.Desktop, FontAwesome.Solid.Desktop,
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
                {
                    Y = offset,
                    Picker = this
                }
            );
            offset += height + padding;

            LeftPanel.Add(new QuickAccessButton(PlatformStrings.User, FontAwesome.Solid.User,
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
                {
                    Y = offset,
                    Picker = this
                }
            );

            offset += height + padding;

            LeftPanel.Add(new QuickAccessButton(PlatformStrings.Pictures, FontAwesome.Solid.Image,
                    Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                {
                    Y = offset,
                    Picker = this
                }
            );

            offset += height + padding;

            LeftPanel.Add(new QuickAccessButton(PlatformStrings.MyMusic, FontAwesome.Solid.Music,
                    Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                {
                    Y = offset,
                    Picker = this
                }
            );

            offset += height + padding;

            LeftPanel.Add(new QuickAccessButton(GlobalStrings.GameTitle, FontAwesome.Solid.Gamepad, PlatformProvider.GamePath)
            {
                Y = offset,
                Picker = this
            });

            // The current map folder is offered only while the editor screen is active.
            if (GameBase.ScreenManager.CurrentScreen is Screens.Editor)
            {
                offset += height + padding;

                LeftPanel.Add(new QuickAccessButton(PlatformStrings.CurrentMap, FontAwesome.Solid.Folder,
                        MapManager.CurrentSet.SetPath)
                    {
                        Y = offset,
                        Picker = this
                    }
                );
            }

            AddInternal(MainDirectorySection = new ScrollableSection(Direction.Vertical)
                {
                    Height = 810,
                    Width = 1200,
                    X = 300,
                    Y = 70,
                    Depth = 0.8f,

                    Masking = true,
                    CornerRadius = 20,
                    Padding = new MarginPadding(10),
                }
            );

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
                    OnClickEvents = Previous,
                }
            );
            
            AddInternal(new ClickableText
                {
                    Text = ">",
                    Font = new FontUsage("Varela", 50),
                    X = 55,
                    Y = 10,
                    OnClickEvents = Next,
                }
            );
            
            // The first listing records the starting directory in the back history, like any other
            // navigation.
            Search(CurrentDirectory);
            this.FadeIn(200, Easing.Out);
            Scale = new Vector2(0.5f);
            this.ScaleTo(1, 400, Easing.OutElastic);
        }

        /// <summary>
        /// Moves one step back: the current directory goes onto the forward stack, and the popped
        /// one is listed without changing the history again. An empty stack makes this a no-op.
        /// </summary>
        private void Previous()
        {
            if (PreviousStack.Count <= 0) return;
            var newPath = PreviousStack.Pop();
            NextStack.Push(CurrentDirectory);
            Search(newPath, false);
        }
        
        /// <summary>
        /// Mirror of Previous: moves one step forward and puts the current directory on the back
        /// stack.
        /// </summary>
        private void Next()
        {
            if (NextStack.Count <= 0) return;
            var newPath = NextStack.Pop();
            PreviousStack.Push(CurrentDirectory);
            Search(newPath, false);
        }
        
        /// <summary>
        /// Returns true for every key, so key presses stop here and do not reach anything behind
        /// the picker.
        /// </summary>
        protected override bool OnKeyDown(KeyDownEvent e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Tab:
                    // Down and Tab move forward; Up moves backward.
                    var forwards = e.Key != Key.Up;
                    
                    if (GetContainingInputManager()!.FocusedDrawable is IDirectoryElement d)
                    {
                        // Focus moves only among visible rows, in ID order, which is the order on
                        // screen.
                        var drawables = MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0).OrderBy(s => ((IDirectoryElement)s).ID).ToArray();
                        // If the focused row is hidden, IndexOf gives -1. Down or Tab then moves
                        // to the first visible row, and Up does nothing.
                        var index = drawables.IndexOf(MainDirectorySection.Where(s => ((IDirectoryElement)s).ID == d.ID).First());

                        if (forwards)
                        {
                            if (drawables.Length - 1 > index)
                            {
                                var drawable = drawables[index + 1];
                                GetContainingInputManager()!.ChangeFocus(drawable);
                                // The check uses 810 as the height of the listing. With
                                // ScrollContent.Y at -450, the visible band is 450 to 1260, and a
                                // row lying partly outside that band triggers a scroll.
                                if (drawable.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) ||
                                    drawable.Y + drawable.Height >
                                    Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                                {
                                    // Scrolls so the row's bottom sits 20 units above the lower
                                    // edge. For example, a row ending at 1300 scrolls to 1300 -
                                    // 810 + 20 = 510.
                                    MainDirectorySection.ScrollTo(drawable.Y + drawable.Height + -810 + 20, false);
                                }
                            }
                        }
                        else
                        {
                            if (index > 0)
                            {
                                var drawable = drawables[index - 1];
                                GetContainingInputManager()!.ChangeFocus(drawable);
                                if (drawable.Y < Math.Abs(MainDirectorySection.ScrollContent.Y) ||
                                    drawable.Y + drawable.Height >
                                    Math.Abs(MainDirectorySection.ScrollContent.Y - 810))
                                {
                                    // Moving backward scrolls the row to the top of the view
                                    // instead.
                                    MainDirectorySection.ScrollTo(drawable, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        var drawables = MainDirectorySection.Where(s => s is IDirectoryElement && s.Alpha > 0).OrderBy(s => ((IDirectoryElement)s).ID).ToArray();
                        if (drawables.Length == 0) break;

                        // With nothing focused, Down focuses the last visible row, while Up and
                        // Tab focus the first.
                        if (forwards && e.Key != Key.Tab)
                        {
                            GetContainingInputManager()!.ChangeFocus(drawables.Last());
                        }
                        else
                        {
                            GetContainingInputManager()!.ChangeFocus(drawables.First());
                        }
                    }

                    break;

                case Key.Enter:
                {
                    if (GetContainingInputManager()!.FocusedDrawable is IDirectoryElement)
                    {
                        // Enter on a focused row commits whatever is currently in the file select
                        // bar.
                        SelectFile();
                    }

                    break;
                }

                case Key.Left:
                {
                    Previous();

                    break;
                }

                case Key.Right:
                {
                    Next();

                    break;
                }

                case Key.Escape:
                {
                    CloseWithoutSelect();

                    break;
                }

                case Key.BackSpace:
                {
                    // Backspace goes to the parent folder, for example "/home/a" to "/home", and
                    // the move is recorded in history. At the root, the parent is null, which
                    // Search turns back into "/".
                    Search(Path.GetDirectoryName(CurrentDirectory));

                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// The two extra mouse buttons step back and forward through history. Every mouse press is
        /// reported as handled.
        /// </summary>
        protected override bool OnMouseDown(MouseDownEvent e)
        {
            switch (e.Button)
            {
                case MouseButton.Button1:
                {
                    Previous();
                    
                    break;
                }

                case MouseButton.Button2:
                {
                    Next();
                    
                    break;
                }
            }

            return true;
        }
    }
}
