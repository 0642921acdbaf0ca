/*
 * Renders one registry node as a collapsible section: a clickable header row and a body listing
 * the node's children. Children come from reflection, either over the public properties declared
 * on the node's own type or over every bindable in a ConfigManager's config store. Each child
 * model carries a Setter that writes back to its source. ValuesToDrawables turns those models into
 * nested drawers or leaf entries, so folders and config managers recurse into further drawers.
 * Clicking the header flips the open state, and Update restacks the children each frame and keeps
 * the open height in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Models.Registry;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Configuration.Tracking;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Utils;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Overlays.Registry.Elements;

public partial class RegistryDrawer : Container
{
    public RegistryEntryModel Entry { get; }

    /// <summary>
    /// Physical config file are stored on disk and reloaded each game loading, Virtual are just memory cached
    /// </summary>
    public bool Physical { get; }

    public Container MainSection { get; private set; }

    /// <summary>
    /// True while the body is expanded; Toggle flips it, and Update only resizes the body while it
    /// is true.
    /// </summary>
    private bool _toggle;

    public List<RegistryEntryModel> Entries { get; } = new();

    public FlexContainer Header { get; set; }

    /// <summary>
    /// Builds one child model per public instance property declared directly on Entry.Type
    /// (DeclaredOnly skips inherited ones), reading each value from Entry.Value.
    /// </summary>
    public RegistryDrawer(RegistryEntryModel entry)
    {
        Entry = entry;
        Physical = false;

        var entries = entry.Type
                           .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        List<RegistryEntryModel> list = new List<RegistryEntryModel>();

        foreach (var prop in entries)
        {
            var val = prop.GetValue(entry.Value);

            // A child is read-only when its parent is, or when its property has no setter. Folder
            // values are the exception, so a getter-only folder property does not force read-only
            // onto everything nested inside it.
            RegistryEntryModel model = new()
            {
                Name = prop.Name,
                Type = prop.PropertyType,
                ReadOnly = Entry.ReadOnly || (
                    (val is not IRegistryFolder) && prop.SetMethod == null
                ),

                Value = val,
            };

            // Writes through reflection onto the parent's value object, so an edit reaches that
            // live instance and not just the model.
            model.Setter += value =>
            {
                prop.SetValue(entry.Value, value);
            };

            list.Add(model);
        }

        Entries = list;
    }

    /// <summary>
    /// Builds one child per bindable held by the config manager; Physical marks these as persisted
    /// config values.
    /// </summary>
    public RegistryDrawer(ConfigManager configManager, RegistryEntryModel entry)
    {
        Entry = entry;
        Physical = true;

        // The store is not public, so it is fetched by reflection on the manager's runtime type
        // and read as a non-generic IDictionary of key to bindable.
        var configstore = configManager.GetType()
                                       .GetField("ConfigStore", BindingFlags.NonPublic | BindingFlags.Instance);

        // SetValue is generic over the value type, so each entry's setter below closes it for that
        // entry.
        var setMethod = configManager.GetType()
                                     .GetMethod("SetValue", BindingFlags.Instance | BindingFlags.Public);

        var configs = configstore.GetValue(configManager) as IDictionary;

        var dic = configs.GetEnumerator();

        while (dic.MoveNext())
        {
            var pair = (DictionaryEntry)dic.Current;
            var bindable = configs[pair.Key] as IBindable;

            var boundProprty = bindable.GetType().GetProperty("Value");
            // The entry type comes from the current value's runtime type, or from the bindable's
            // declared value type when the value is null.
            var initVal = boundProprty.GetValue(bindable);
            var valueType = initVal?.GetType() ?? boundProprty.PropertyType;

            // Unlike the property-based constructor, read-only here depends only on the value
            // implementing IRegistryReadOnly, not on the parent. The bindable is kept on the model
            // next to the snapshot in Value.
            RegistryEntryModel model = new()
            {
                Name = pair.Key.ToString() ?? "null",
                Type = valueType,
                Value = initVal,
                ReadOnly = initVal is IRegistryReadOnly,
                Bindable = bindable,
            };

            model.Setter += value =>
            {
                // For example, an int value closes SetValue<int>, which is then called with the
                // dictionary key and the new value.
                var generic = setMethod.MakeGenericMethod(valueType);
                generic.Invoke(configManager, [pair.Key, value]);
            };

            Entries.Add(model);
        }
    }

    /// <summary>
    /// Builds the header (hover highlight, name, and read-only, Physical/Virtual and type badges)
    /// and the body. The body gets no height here, so with masking it starts collapsed.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        AutoSizeAxes = Axes.Y;
        RelativeSizeAxes = Axes.X;
        Header = new FlexContainer()
        {
            Height = 30,
            RelativeSizeAxes = Axes.X,
            Masking = true,
            CornerRadius = 2
        };

        Box bg;

        // Kept in a local so the hover handlers below can fade it; Depth 1 puts it behind the name
        // text at Depth -1.
        Header.Add(bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.White.Opacity(.3f),
            Depth = 1,
            Alpha = 0
        });

        Header.Add(new SpriteText()
        {
            Text = Entry.Name,
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 10,
            Depth = -1
        });

        var metaContainer = new TextFlowContainer(s =>
        {
            s.Font = new FontUsage("Varela", 20);
        })
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            AutoSizeAxes = Axes.Both,
            X = -10,
        };

        if (Entry.ReadOnly)
        {
            metaContainer.AddText(new SpriteText
            {
                Text = "Read Only ",
                Colour = Colour4.Red,
                Alpha = .5f,
            });
        }

        metaContainer.AddText(new ClickableText
        {
            Text = Physical ? "Physical" : "Virtual",
            OriginColour = Colour4.LimeGreen,
            HoverColour = Colour4.LimeGreen,
            TooltipText = Physical ? "Physical registery are stored between sessions" : "Virtual registery are stored in memory",
        });

        // Only config-backed drawers show the storage class name, inside angle brackets, with its
        // full name in the tooltip.
        if (Physical)
        {
            metaContainer.AddText(new SpriteText
            {
                Text = "<",
                Colour = Colour4.Gray,
            });

            metaContainer.AddText(new ClickableText
            {
                Text = Entry.Type.Name,
                OriginColour = GameColors.Primary,
                HoverColour = GameColors.Primary,
                TooltipText = Entry.Type.FullName,
                TooltipDesc = "This class Handles the storage of the registery"
            });

            metaContainer.AddText(new SpriteText
            {
                Text = ">",
                Colour = Colour4.Gray,
            });
        }

        Header.OnClickEvent += _ =>
        {
            Toggle();
        };

        Header.OnHoverEvent += _ =>
        {
            bg.FadeIn(100, Easing.None);
        };

        Header.OnHoverLostEvent += _ =>
        {
            bg.FadeOut(100, Easing.None);
        };

        AddInternal(Header);

        Header.Add(metaContainer);

        // Sits just under the 30-unit header and is right-aligned at 98% width, so nested content
        // appears indented; masking hides children beyond the current height.
        MainSection = new Container()
        {
            RelativeSizeAxes = Axes.X,
            Width = .98f,
            Masking = true,
            Y = Header.Height,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
        };

        // Nested folders and config managers become further drawers, which gives a recursive tree.
        MainSection.AddRange(ValuesToDrawables(Entries));

        AddInternal(MainSection);
    }

    private void Toggle()
    {
        _toggle = !_toggle;

        if(_toggle)
        {
            // Opening animates to the children's summed height plus 10, so children of 30 and 40
            // give 80; closing animates to 0.
            MainSection.ResizeHeightTo(MainSection.Sum(e => e.DrawHeight) + 10, 100, Easing.OutQuint);
        }
        else
        {
            MainSection.ResizeHeightTo(0, 100, Easing.OutQuint);
        }
    }

    /// <summary>
    /// Stacks the children vertically each frame, because MainSection is a plain Container. Each
    /// child's Y is the summed DrawHeight of the children before it, so heights 30 and 40 place
    /// them at 0 and 30. While open, the body height follows that total plus 10, so a nested drawer
    /// opening or closing resizes this one too.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        float y = 0f;

        foreach (var child in MainSection)
        {
            child.Y = y;
            y += child.DrawHeight;
        }

        if(_toggle)
        {
            MainSection.Height = y + 10;
        }
    }

    /// <summary>
    /// Picks the drawable by the runtime type of each Value. Folders and config managers recurse
    /// into RegistryDrawer, the latter through the config constructor. Anything else, including
    /// null, becomes a leaf RegistryEntry. The folder case is checked first, so a value that is
    /// both uses the property-based constructor.
    /// </summary>
    public static IEnumerable<Drawable> ValuesToDrawables(List<RegistryEntryModel> list)
    {
        foreach (var model in list)
        {
            switch (model.Value)
            {
                case IRegistryFolder: yield return new RegistryDrawer(model); continue;
                case ConfigManager config: yield return new RegistryDrawer(config, model); continue;
                default: yield return new RegistryEntry(model); continue;
            }
        }
    }
}
