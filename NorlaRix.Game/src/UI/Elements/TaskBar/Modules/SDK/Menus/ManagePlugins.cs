/*
 * Builds a two-pane plugin manager: a 400-wide list on the left that sorts plugins into enabled,
 * disabled and rejected categories, and a page on the right for the focused plugin. Each category
 * fills itself from PluginManager.Plugins once it has finished loading. After that, PluginManager
 * events move single entries between categories instead of rebuilding the list. Entries and pages
 * send clicks, delete requests and store requests back into FocusPlugin and PromptDeletePlugin.
 * The focused plugin, its entry and its page are shared state that the handlers keep in step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.SDK;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.SDK;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Menus;

public partial class ManagePlugins : Container
{
	[Resolved]
	private PluginManager PluginManager { get; set; }

	[Resolved]
	private OverlayManager Overlays { get; set; }

	public ScrollableSection<FillFlowContainer<PluginCategory>> LeftPanel { get; private set; }

	public Box LeftBackground  { get; private set; }

	public PluginCategory EnabledCategory  { get; private set; }
	public PluginCategory DisabledCategory { get; private set; }
	public PluginCategory RejectedCategory { get; private set; }

	public Plugin FocusedPlugin { get; private set; }

	public PluginEntry FocusedPluginEntry { get; private set; }

	public PluginPage? FocusedPluginPage { get; private set; }

	[BackgroundDependencyLoader]
	private void Load()
	{
		// Depth 1 draws this background behind LeftPanel, which has Depth 0, because osu.Framework
		// draws higher depths further back.
		LeftBackground = new Box
		{
			Colour         = GameColors.Background,
			RelativeSizeAxes = Axes.Y,
			Width            = 400,
			Depth            = 1
		};

		AddInternal(LeftBackground);

		LeftPanel = new ScrollableSection<FillFlowContainer<PluginCategory>>(Direction.Vertical)
		{
			Width            = 400,
			RelativeSizeAxes = Axes.Y,
			Padding          = new MarginPadding(10),
			Depth            = 0
		};

		AddInternal(LeftPanel);

		var categories = new FillFlowContainer<PluginCategory>
		{
			AutoSizeAxes = Axes.Y,
			Width        = 400,
			Direction    = FillDirection.Vertical,
			Spacing      = new Vector2(0, 10),
			Padding      = new MarginPadding(10),

			Children =
			[
				EnabledCategory = new PluginCategory(
					FontAwesome.Solid.CheckCircle,
					PluginManagerStrings.Enabled,
					GameColors.DifficultyNormal
				),

				DisabledCategory = new PluginCategory(
					FontAwesome.Solid.TimesCircle,
					PluginManagerStrings.Disabled,
					GameColors.DndColor
				),

				RejectedCategory = new PluginCategory(
					FontAwesome.Solid.ExclamationCircle,
					PluginManagerStrings.Rejected,
					GameColors.DifficultyHard
				)
			]
		};

		// Each category is filled only when its own load completes, so AddPlugin never runs on a
		// category that has not loaded yet.
		EnabledCategory.OnLoadComplete += _ =>
		{
			PluginManager.Plugins.Where(p => p.State == PluginState.Enabled)
			             .ToList()
			             .ForEach(p => EnabledCategory.AddPlugin(GeneratePluginEntry(p)));
		};

		DisabledCategory.OnLoadComplete += _ =>
		{
			PluginManager.Plugins.Where(p => p.State == PluginState.Disabled)
			             .ToList()
			             .ForEach(p => DisabledCategory.AddPlugin(GeneratePluginEntry(p)));
		};

		RejectedCategory.OnLoadComplete += _ =>
		{
			PluginManager.Plugins.Where(p => p.State == PluginState.Rejected)
			             .ToList()
			             .ForEach(p => RejectedCategory.AddPlugin(GeneratePluginEntry(p)));

			// The rejected group starts hidden when no plugin is rejected; EnablePlugin and
			// ImportPlugin show it again when an entry arrives.
			if (RejectedCategory.PluginList.Count == 0)
			{
				RejectedCategory.Hide();
			}
		};

		LeftPanel.Add(categories);

		// Every later change to the list arrives through these four events, not through a rebuild.
		PluginManager.OnPluginLoaded   += ImportPlugin;
		PluginManager.OnPluginUnloaded += DeletePlugin;

		PluginManager.OnPluginEnabled  += EnablePlugin;
		PluginManager.OnPluginDisabled += DisablePlugin;
	}

	/// <summary>
	/// Both the first fill and the event handlers create entries here, so every entry has its
	/// click, delete and store handlers attached.
	/// </summary>
	public PluginEntry GeneratePluginEntry(Plugin plugin)
	{
		var entry = new PluginEntry(plugin);

		entry.OnClickEvent       += p => FocusPlugin(p);
		entry.OnDelete           += PromptDeletePlugin;
		entry.OnOpenInStoreView  += ViewPluginOnOpenInStore;

		return entry;
	}

	public void EnablePlugin(Plugin plugin)
	{
		// A plugin leaves the disabled group either way; one that fails to enable ends up in the
		// rejected group.
		DisabledCategory.RemovePlugin(plugin);
		// The state is read after the enable attempt, so a plugin whose state is Rejected when the
		// event fires is placed in the rejected group.
		if (plugin.State == PluginState.Enabled)
		{
			EnabledCategory.AddPlugin(GeneratePluginEntry(plugin));
		}
		else
		{
			RejectedCategory.AddPlugin(GeneratePluginEntry(plugin));
		}

		if (RejectedCategory.PluginList.Count == 0)
		{
			RejectedCategory.Hide();
		}
		else
		{
			RejectedCategory.Show();
		}

		// Calling FocusPlugin again rebuilds the page so it shows the plugin's new state.
		if (plugin == FocusedPlugin)
		{
			FocusPlugin(plugin);
		}
	}

	public void DisablePlugin(Plugin plugin)
	{
		EnabledCategory.RemovePlugin(plugin);

		DisabledCategory.AddPlugin(GeneratePluginEntry(plugin));

		if (plugin == FocusedPlugin)
		{
			FocusPlugin(plugin);
		}
	}

	public void ImportPlugin(Plugin plugin)
	{
		// Any state other than these three throws.
		switch (plugin.State)
		{
			case PluginState.Enabled:
				EnabledCategory.AddPlugin(GeneratePluginEntry(plugin));
				break;

			case PluginState.Disabled:
				DisabledCategory.AddPlugin(GeneratePluginEntry(plugin));
				break;

			case PluginState.Rejected:
				RejectedCategory.AddPlugin(GeneratePluginEntry(plugin));
				RejectedCategory.Show();
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public void DeletePlugin(Plugin plugin)
	{
		switch (plugin.State)
		{
			// When an enabled plugin is unloaded, it is disabled first; the disable event moves it
			// to the disabled group, from which it is then removed.
			case PluginState.Enabled:
				PluginManager.Disable(plugin);
				DisabledCategory.RemovePlugin(plugin);
				break;

			case PluginState.Disabled:
				DisabledCategory.RemovePlugin(plugin);
				break;

			case PluginState.Rejected:
				RejectedCategory.RemovePlugin(plugin);
				break;
		}

		// Only the page is expired here; FocusedPlugin and FocusedPluginEntry still refer to the
		// removed plugin.
		if (plugin == FocusedPlugin)
		{
			FocusedPluginPage?.Expire();
		}
	}

	public void FocusPlugin(Plugin plugin)
	{
		// The highlight moves only when a different plugin is chosen, but the page below is
		// rebuilt on every call, so calling this for the same plugin refreshes its page.
		if (FocusedPlugin != plugin)
		{
			if (FocusedPluginEntry is not null)
			{
				FocusedPluginEntry.IsFocused = false;
			}

			FocusedPlugin = plugin;

			// All three categories are searched because the plugin may be in any of them; if no
			// entry matches, FocusedPluginEntry keeps the previous, now unfocused entry.
			var pluginEntry = new[] { EnabledCategory, DisabledCategory, RejectedCategory }
			                  .SelectMany(c => c.PluginList)
			                  .FirstOrDefault(p => p.Plugin == plugin);

			if (pluginEntry is not null)
			{
				pluginEntry.IsFocused = true;
				FocusedPluginEntry    = pluginEntry;
			}
		}

		FocusedPluginPage?.Expire();

		// The page fills the space to the right of the 400-wide list; for example, a container
		// 1200 wide gives an 800-wide page at X 400.
		FocusedPluginPage = new PluginPage(plugin)
		{
			Width   = this.Width - 400,
			Height  = this.Height,
			X       = 400,
			Padding = new MarginPadding(10)
		};

		FocusedPluginPage.OnDelete    += PromptDeletePlugin;
		FocusedPluginPage.OnStoreView += ViewPluginOnOpenInStore;

		AddInternal(FocusedPluginPage);
	}

	public void PromptDeletePlugin(Plugin plugin)
	{
		// Holding Shift skips the confirmation dialog and unloads the plugin at once.
		if (GetContainingInputManager()!.CurrentState.Keyboard.ShiftPressed)
		{
			PluginManager.Unload(plugin);
			return;
		}

		async Task Run()
		{
			// The yes/no dialog is awaited inside Run, which is passed to TaskUtils.LongRun, so
			// this method returns before the user answers.
			if (await Overlays.ShowYesNoDialog(
				    PluginManagerStrings.DeletePlugin,
				    GlobalStrings.DeletePrompt(plugin.Name)
			    )
			   )
			{
				// Schedule queues the unload on this drawable's update loop instead of running it
				// directly from the awaited continuation.
				Schedule(() => PluginManager.Unload(plugin));
			}
		}

		TaskUtils.LongRun(Run);
	}

	/// <summary>
	/// Store requests from entries and pages end here, and the method does nothing with them.
	/// </summary>
	public void ViewPluginOnOpenInStore(Plugin plugin)
	{
	}
}
