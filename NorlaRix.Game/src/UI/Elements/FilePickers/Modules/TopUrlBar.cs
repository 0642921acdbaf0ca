/*
 * Path bar for a file picker that shows the current folder as a row of clickable segments
 * separated by '>' and, when clicked, swaps in a text box for typing a path. Pressing Enter on a
 * path that exists as a directory goes through UpdateUrl. UpdateUrl normalises separators on
 * Windows, stores the path, asks the parent picker to search it, and rebuilds the segment row.
 * While typing, the box border turns green or red depending on whether the text names an existing
 * directory. Losing focus hides the box and puts the stored path back.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.FilePickers.Modules;

public partial class TopUrlBar : Container
{
    private string _url;

    public TopUrlBar(string url)
    {
        _url = url;
        Masking = true;
        CornerRadius = 10f;
    }

    /// <summary>
    /// The setter also writes the text box's text and placeholder, so it can only be used after
    /// Load has created the box.
    /// </summary>
    protected string URL
    {
        get => _url;
        set
        {
            _url = value;
            TopBarWriteMode.Text = value;
            TopBarWriteMode.PlaceholderText = value;
        }
    }

    [Resolved] private IPlatformProvider PlatformProvider { get; set; }

    protected NorlaRixUiTextBox TopBarWriteMode { get; set; }
    protected FillFlowContainer UrlContainer { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // A click on the background reveals the hidden text box and gives it focus, in a scheduled
        // step rather than inside the click handler itself.
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1f,
            OnClickEvent = _ =>
            {
                Schedule(() =>
                {
                    TopBarWriteMode.Alpha = 1;
                    GetContainingInputManager()!.ChangeFocus(TopBarWriteMode);
                });
            }
        });

        AddInternal(TopBarWriteMode = new NorlaRixUiTextBox
        {
            Height = 1,
            Width = 1,
            Text = _url,
            RelativeSizeAxes = Axes.Both,
            Depth = -1f,
            PlaceholderText = _url,
            Alpha = 0
        });

        TopBarWriteMode.OnCommit += TriggerSearch;
        // Only an explicit commit searches. Leaving the box discards the typed text instead of
        // submitting it.
        TopBarWriteMode.CommitOnFocusLost = false;

        TopBarWriteMode.OnFocusEvent += () =>
        {
            TopBarWriteMode?.FadeIn(100);
        };

        TopBarWriteMode.OnFocusLostEvent += () =>
        {
            TopBarWriteMode!.BorderThickness = 0;

            Schedule(() =>
            {
                // Restoring the stored path means the box shows it again the next time it opens.
                TopBarWriteMode!.Text = URL;
            });

            TopBarWriteMode?.FadeOut(100);
        };

        TopBarWriteMode.OnTextChanged += () =>
        {
            if (Directory.Exists(TopBarWriteMode.Text))
            {
                TopBarWriteMode.BorderThickness = 2f;
                TopBarWriteMode.BorderColour = Colour4.LimeGreen;
            }
            else
            {
                TopBarWriteMode.BorderThickness = 2f;
                TopBarWriteMode.BorderColour = Colour4.Red;
            }
        };

        AddInternal(UrlContainer = new FillFlowContainer
        {
            Direction = FillDirection.Horizontal,
            RelativeSizeAxes = Axes.Y,
            Spacing = new Vector2(10, 0),
            Depth = 0,
            X = 5
        });
    }

    public void TriggerSearch(TextBox sender, bool newText)
    {
        // Paths that are not existing directories are ignored, and the red border is the only
        // feedback.
        if (Directory.Exists(sender.Text))
        {
            UpdateUrl(sender.Text, true);
        }
    }

    public void UpdateUrl(string url, bool search = true)
    {
        if (PlatformProvider.OperatingSystem == Enums.OperatingSystem.Windows && url != "")
        {
            url = url.Replace("/", "\\");
        }

        // The assignment is scheduled because the URL setter updates the text box.
        Schedule(() => { URL = url; });

        // The parent is cast directly to a file picker, so this bar is expected to sit inside one.
        if (search)
        {
            ((IFilePicker?)Parent)?.Search(url);
        }

        bool windows = PlatformProvider.OperatingSystem == Enums.OperatingSystem.Windows;

        // Splitting on both separator kinds and dropping empty entries turns "/home/me/" into home
        // and me.
        var folders = url.Split("/\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

        UrlContainer.Clear();
        // Prepends a root segment. Outside Windows this is "/", so segment paths rebuilt from the
        // list stay absolute.
        folders.Insert(0, windows ? "" : "/");

        for (var i = 0; i < folders.Count; i++)
        {
            // A dimmed '>' goes before every segment except the first.
            if (i != 0)
            {
                UrlContainer.Add(new SpriteText
                {
                    Text = ">",
                    Font = new FontUsage("Varela", 30f),
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    Alpha = 0.5f
                });
            }

            // Each segment's URL combines the segments from the root up to and including itself.
            // For example, the segments /, home and me give "/home" for the second.
            var clickableUrlElement = new ClickableUrlElement
            {
                Title = folders[i],
                URL = Path.Combine(folders.GetRange(0, i + 1).ToArray()),
                TopUrlBar = this
            };

            // Only the last segment gets this handler, so the row is measured once its final
            // element has loaded.
            if (i == folders.Count - 1)
            {
                clickableUrlElement.OnLoadComplete += _ =>
                {
                    Schedule(() =>
                    {
                        // The row's width is the right edge of the furthest segment plus a margin
                        // of 5.
                        float width =
                            UrlContainer.FlowingChildren.OrderBy(s => s.X).Last().X +
                            UrlContainer.FlowingChildren.OrderBy(s => s.X).Last().Width + 5;

                        // When the row overflows, it shifts left by the excess and widens by the
                        // same amount, keeping the deepest folders visible. For example, a
                        // 900-wide row in an 800-wide bar moves to X -100.
                        if (width > Width)
                        {
                            float extra = width - Width;

                            UrlContainer.X = 0 - extra;
                            UrlContainer.Width = Width + extra;
                        }
                        else
                        {
                            UrlContainer.X = 5;
                        }
                    });
                };
            }

            UrlContainer.Add(clickableUrlElement);
        }
    }
}
