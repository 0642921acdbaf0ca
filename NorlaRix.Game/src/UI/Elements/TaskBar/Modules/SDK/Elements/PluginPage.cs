/*
 * Builds a detail page for one plugin: a wrapping title made of the name, a dimmed "by" and the
 * author, an underline bar, a scrollable markdown description, and a row of buttons along the
 * bottom. The middle button is picked from Plugin.State when Load runs, and it calls PluginManager
 * directly to enable or disable the plugin. The store and delete buttons only raise OnStoreView
 * and OnDelete and leave the real action to subscribers.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Cursor;
using osuTK;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Localisation;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Markdown;
using NorlaRix.Game.Models.SDK;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Enums.SDK;
using NorlaRix.Game.Localisation.Strings.Modules;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements;

public partial class PluginPage : Container
{
    /// <summary>
    /// The plugin to show in the page.
    /// </summary>
    public Plugin Plugin { get; }

    /// <summary>
    /// Return true if its an online plugin.
    /// </summary>
    public bool OnlinePage { get; }

    /// <summary>
    /// A event to trigger if the ViewOnStore button click.
    /// </summary>
    public event Action<Plugin> OnStoreView;

    /// <summary>
    /// A event to trigger if the Delete button click.
    /// </summary>
    public event Action<Plugin> OnDelete;

    /// <summary>
    /// Injected at load. In this class it is used only inside the enable and disable button
    /// actions.
    /// </summary>
    [Resolved]
    private PluginManager PluginManager { get; set; }

    public PluginPage(Plugin plugin)
    {
        Plugin = plugin;
        OnlinePage = false;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // A text flow lets the three parts, each in a different font size, sit on one line and
        // wrap together across the full width.
        TextFlowContainer titleContainer = new TextFlowContainer()
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y
        };

        titleContainer.AddText(new SpriteText()
        {
            Text = Plugin.Name,
            Font = new FontUsage("Varela", 50f)
        });

        // The spaces around the localised word keep it apart from the plugin name and the author.
        titleContainer.AddText(new SpriteText()
        {
            Text = LocalisableString.Interpolate($" {Localisation.Strings.System.GlobalStrings.By} "),
            Alpha = 0.5f,
            Font = new FontUsage("Varela", 30f)
        });

        titleContainer.AddText(new SpriteText()
        {
            Text = Plugin.Author,
            Colour = Constants.GameColors.Secondary,
            Font = new FontUsage("Varela", 40f)
        });

        AddInternal(titleContainer);

        // Thin rounded bar at the fixed position Y 55 under the title. It stays there even if the
        // title wraps onto more lines.
        AddInternal(new BlockingBox()
        {
            RelativeSizeAxes = Axes.X,
            Height = 5f,
            Y = 55f,
            Masking = true,
            CornerRadius = 2.5f
        });

        WikiMarkdownContainer description = new WikiMarkdownContainer()
        {
            Width = 1000f,
            AutoSizeAxes = Axes.Y
        };

        // A plugin with no description gets a localised placeholder. ToString turns it into the
        // plain string that this Text is given, as with Plugin.Description.
        if (Plugin.Description != null)
        {
            description.Text = Plugin.Description;
        }
        else
        {
            description.Text = PluginManagerStrings.DescriptionNotProvided.ToString();
        }

        // Starts at Y 70, 10 units below the 5-tall bar that ends at 60. It scrolls the 1000-wide
        // description inside a fixed height of 750.
        ScrollableSection container = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.X,
            Height = 750f,
            Y = 70f,
            Child = description
        };

        AddInternal(container);

        // Only Enabled and Disabled get a button that does something. Every other state falls
        // through to default.
        switch (Plugin.State)
        {
            case PluginState.Enabled:
                AddInternal(new UISmallButton(PluginManagerStrings.DisablePlugin, new Vector2(0f, -25f), new Vector2(700, 50f), Constants.GameColors.PrimarySubtle, () => PluginManager.Disable(Plugin), Anchor.BottomCentre, Anchor.BottomCentre)
                {
                    FontFamily = "Varela",
                    SFontSize = 40f,
                    TooltipText = PluginManagerStrings.DisablePlugin
                });
                break;

            case PluginState.Disabled:
                AddInternal(new UISmallButton(PluginManagerStrings.EnablePlugin, new Vector2(0f, -25f), new Vector2(700f, 50f), Constants.GameColors.PrimarySubtle, () => PluginManager.Enable(Plugin), Anchor.BottomCentre, Anchor.BottomCentre)
                {
                    FontFamily = "Varela",
                    SFontSize = 40f,
                    TooltipText = PluginManagerStrings.EnablePlugin
                });
                break;

            default:
                // No action is passed and input is off, so this half-transparent button only shows
                // the rejected label and its tooltip.
                AddInternal(new UISmallButton(PluginManagerStrings.RejectedPlugin, new Vector2(0f, -25f), new Vector2(700, 50f), Constants.GameColors.PrimarySubtle, null, Anchor.BottomCentre, Anchor.BottomCentre)
                {
                    HandleInput = false,
                    Alpha = 0.5f,
                    FontFamily = "Varela",
                    SFontSize = 40f,
                    TooltipText = PluginManagerStrings.RejectedPlugin
                });
                break;
        }

        // Icon buttons pass the FontAwesome glyph as their text and the icon font as FontFamily,
        // so the label draws as the icon. At X -400, a 70-wide button spans -435 to -365, just
        // left of the 700-wide main button's edge at -350.
        AddInternal(new UISmallButton(FontAwesome.Solid.Globe.Icon.ToString(), new Vector2(-400f, -25f), new Vector2(70f, 50f), Constants.GameColors.Tertiary, () => OnStoreView?.Invoke(Plugin), Anchor.BottomCentre, Anchor.BottomCentre)
        {
            FontFamily = FontAwesome.Solid.Globe.Family,
            SFontSize = 30f,
            TooltipText = PluginManagerStrings.ViewOnStore
        });

        // Mirrors the globe button at X 400. It only raises OnDelete, so with no subscriber a
        // click does nothing.
        AddInternal(new UISmallButton(FontAwesome.Solid.TrashAlt.Icon.ToString(), new Vector2(400f, -25f), new Vector2(70f, 50f), Constants.GameColors.DndColor, () => OnDelete?.Invoke(Plugin), Anchor.BottomCentre, Anchor.BottomCentre)
        {
            FontFamily = FontAwesome.Solid.TrashAlt.Family,
            SFontSize = 30f,
            TooltipText = PluginManagerStrings.DeletePlugin,
            TooltipDesc = PluginManagerStrings.DeletePluginDesc,
        });
    }
}
