/*
 * Builds the wiki navigation list: on its first Update it creates a WikiManager for
 * General.WikiURL, injects dependencies and starts loading, and on completion fills MainSection
 * with a home entry, the root pages, then the root folders. Each frame it restacks the scroll
 * content top to bottom, and FocusOn walks a name path through the folder buttons to scroll to a
 * page.
 */
using System.Linq;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Elements;

public class NavigationMenu : Container
{
    /// <summary>
    /// Stays null until the first Update, so FocusOn can't run before then.
    /// </summary>
    public WikiManager? WikiEngine { get; private set; }

    public ScrollableSection MainSection { get; private set; } = null!;
    public WikiNode BaseNode { get; private set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [BackgroundDependencyLoader]
    private void Load()
    {
        MainSection = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 0
        };

        AddInternal(MainSection);
    }

    private void WikiEngine_OnLoadComplete(WikiManager obj)
    {
        BaseNode = obj.BaseNode;

        // The home entry uses a page made here rather than one from the tree; its icon, colour and
        // offset are set once it has loaded.
        DocumentButton homePage = new DocumentButton(new WikiPage() { Name = "Home", Url = "home" }, 1);
        homePage.OnLoadComplete += _ =>
        {
            homePage.Icon.Icon = FontAwesome.Solid.Home;
            homePage.Icon.Colour = Colour4.White;
            homePage.X = -10;
        };
        MainSection.Add(homePage);
        WikiWindow.Instance!.SetWindow(homePage.WikiPage);

        foreach (WikiPage wikiPage in BaseNode.UnderlyingPages)
        {
            MainSection.Add(new DocumentButton(wikiPage, 1) { X = -10 });
        }

        foreach (WikiNode wikiNode in BaseNode.UnderlyingNodes)
        {
            MainSection.Add(new FolderButton(wikiNode, 1) { X = -10 });
        }
    }
    
    protected override void Update()
    {
        if (WikiEngine == null)
        {
            WikiEngine = new WikiManager(General.WikiURL);
            Dependencies.Inject(WikiEngine);
            WikiEngine.OnLoadComplete += WikiEngine_OnLoadComplete;

            // The failure message's action calls Initialize again to retry the load.
            WikiEngine.OnFail += s =>
            {
                Overlays.ShowMessage(WikiStrings.LoadingError(s),
                    Colour4.Red,
                    5000, () =>
                    {
                        WikiEngine.Initialize();
                    },
                    NotificationSource.Server,
                    true);
            };

            WikiEngine.Initialize();
        }

        // Example: entries 40, 40 and 60 tall land at Y 10, 55 and 100.
        float position = 10;
        foreach (Drawable drawable in MainSection.ScrollContent)
        {
            drawable.Y = position;
            position += drawable.Height + 5;
        }

        base.Update();
    }

    public void FocusOn(string[] accessPath)
    {
        // Index of the last segment; for an empty path the loop doesn't run and nothing happens.
        int count = accessPath.Length - 1;
        int parse = 0;
        WikiNode currentNode = WikiEngine!.BaseNode;
        var currentDrawables = MainSection.ScrollContent.Children.ToList();
        foreach (var path in accessPath)
        {
            // The last segment names a page; names are lowercased before comparing, so only a
            // lowercase segment matches, and nothing scrolls if the page is absent.
            if (parse == count)
            {
                var page = currentNode.UnderlyingPages.Find(s => s.Name.ToLower() == path);
                if (page != null)
                {
                    var documentButton = currentDrawables.Find(s => s is DocumentButton d && d.WikiPage.Name.ToLower() == path);
                    MainSection.ScrollTo(documentButton!);
                }

                break;
            }
            // Earlier segments must name a folder among the current entries, which is opened and
            // searched next; e.g. ["guides", "setup"] opens guides, then seeks page setup inside
            // it.
            if (currentDrawables.Find(s => s is FolderButton d && d.WikiNode.Name.ToLower() == path) is FolderButton foundFolder)
            {
                parse++;
                foundFolder.Open();
                currentNode = foundFolder.WikiNode;
                currentDrawables = foundFolder.FolderContent.Children.ToList();
                continue;
            }

            // Stops at the first segment with no matching folder.
            break;
        }
    }
}
