/*
 * Builds one row of a registry editor. On the left is a label with the entry name, its type in
 * angle brackets and an optional read-only marker; on the right is an editor chosen from the
 * entry. Edits made in a control are written back through Entry.Set. When the entry has a
 * Bindable, SetEvent subscribes a generic handler by reflection, so outside changes refresh the
 * control and flash UpdateIndicator. The handlers use controls created in Load, so they depend on
 * Load having run first.
 */
namespace NorlaRix.Game.UI.Elements.Overlays.Registry.Elements;

using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models.Registry;
using NorlaRix.Game.UI.Elements.TextAreas;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Logging;

public partial class RegistryEntry : Container
{
    public RegistryEntryModel Entry { get; }
    /// <summary>
    /// At most one of these four controls is assigned, the one matching the chosen editor; the rest
    /// stay null.
    /// </summary>
    public DropDown<object>? EnumDropdown { get; set; }
    public NorlaRixTextBox? StringTextBox { get; set; }
    public ToggleSwitch? BooleanSwitch { get; set; }
    public osu.Framework.Graphics.Sprites.SpriteText? ReadOnlyText { get; set; }

    public Box UpdateIndicator { get; private set; }

    public RegistryEntry(RegistryEntryModel entry)
    {
        Entry = entry;
    }

    [Resolved]
    private Managers.OverlayManager Overlays { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AutoSizeAxes = Axes.Y;
        RelativeSizeAxes = Axes.X;

        // The label reads as the name followed by "<Type>", and the type name carries a tooltip
        // with the full type name.
        TextFlowContainer textFlow = new(
            s => { s.Font = new osu.Framework.Graphics.Sprites.FontUsage("Varela", 20); })
        {
            Text = Entry.Name,
            X = 10,
            Depth = -1,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            AutoSizeAxes = Axes.Both
        };
        textFlow.AddText(new osu.Framework.Graphics.Sprites.SpriteText() { Text = "<", Colour = Colour4.Gray }, _ => { });
        textFlow.AddText(new ClickableText()
        {
            Text = Entry.Type.Name,
            OriginColour = GameColors.Primary,
            HoverColour = GameColors.Primary,
            TooltipText = Entry.Type.FullName
        }, _ => { });
        textFlow.AddText(new osu.Framework.Graphics.Sprites.SpriteText() { Text = ">", Colour = Colour4.Gray }, _ => { });
        if (Entry.ReadOnly)
            textFlow.AddText(new osu.Framework.Graphics.Sprites.SpriteText()
            {
                Text = " Read Only",
                Colour = Colour4.Red,
                Alpha = 0.5f
            }, _ => { });
        AddInternal(textFlow);

        AddInternal(new Box()
        {
            RelativeSizeAxes = Axes.X,
            Height = 1,
            Alpha = 0.2f,
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.BottomLeft
        });

        // The editor column takes the right half of the row.
        Container container = new Container() { RelativeSizeAxes = Axes.X, AutoSizeAxes = Axes.Y, Width = 0.5f, Anchor = Anchor.CentreRight, Origin = Anchor.CentreRight };
        // AlwaysPresent keeps the box taking part in the scene graph while its alpha is 0, so its
        // fade transforms still run.
        AddInternal(UpdateIndicator = new Box() { RelativeSizeAxes = Axes.X, Height = 30, Depth = 1, Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, Alpha = 0f, AlwaysPresent = true });
        AddInternal(container);

        if (Entry.ReadOnly)
        {
            container.Add(ReadOnlyText = new osu.Framework.Graphics.Sprites.SpriteText()
            {
                Text = Entry.Value?.ToString() ?? string.Empty,
                Alpha = 0.5f,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                X = -10,
            });

            if (Entry.Bindable != null)
                SetEvent(nameof(ReadOnlyTextBindableChange));
        }
        else
        {
            // This matches on the short CLR name, so typeof(int).Name is "Int32" and
            // typeof(float).Name is "Single". Types not listed here fall through to default.
            switch (Entry.Type.Name)
            {
                case "Boolean":
                    // The initial state is on only when Value is a boxed true; null or any other
                    // value starts it off.
                    container.Add(BooleanSwitch = new ToggleSwitch(GameColors.Secondary)
                    {
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        X = -10,
                        Width = 30,
                        Height = 20,
                        State = Entry.Value is true
                    });

                    BooleanSwitch.OnChange += () => Entry.Set(BooleanSwitch.State);
                    if (Entry.Bindable != null)
                        SetEvent(nameof(BooleanBindableChange));
                    break;
                case "Int32" or "Single" or "Double":
                    container.Add(StringTextBox = new NorlaRixTextBox()
                    {
                        Text = Entry.Value?.ToString() ?? string.Empty,
                        RelativeSizeAxes = Axes.X,
                        Height = 30
                    });
                    StringTextBox.OnCommit += (sender, text) =>
                    {
                        // The handler runs only when the commit flag is true, on a commit of changed
                        // text.
                        if (text)
                        {
                            // ParseNumber is generic over the numeric type, so it is called by
                            // reflection with Entry.Type as T. For example, the text "1.5" on a
                            // Single entry becomes 1.5f.
                            typeof(RegistryEntry)
                                .GetMethod("ParseNumber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                .MakeGenericMethod(Entry.Type)
                                .Invoke(this, [sender]);
                        }
                    };
                    if (Entry.Bindable != null)
                        SetEvent(nameof(StringBindableChange));
                    break;
                case "String":
                    container.Add(StringTextBox = new NorlaRixTextBox() { Text = Entry.Value?.ToString() ?? string.Empty, RelativeSizeAxes = Axes.X, Height = 30 });
                    // Strings need no conversion, so a committed edit is stored as the raw text.
                    StringTextBox.OnCommit += (sender, text) =>
                    {
                        if (text)
                            Entry.Set(sender.Text);
                    };
                    if (Entry.Bindable != null)
                        SetEvent(nameof(StringBindableChange));
                    break;
                default:
                    // The runtime type of Value decides here, not Entry.Type, so a null Value
                    // skips the dropdown and is shown as read-only text.
                    if (Entry.Value?.GetType().IsEnum == true)
                    {
                        var values = Enum.GetValues(Entry.Value.GetType());
                        var dict = new System.Collections.Generic.Dictionary<string, object>();
                        foreach (var value in values)
                        {
                            // Keys are member names, so aliased members with equal values collapse
                            // to one key. "no_value" is used only if ToString returns null.
                            dict[value.ToString() ?? "no_value"] = value;
                        }
                        EnumDropdown = new DropDown<object>(dict, Entry.Value) { Height = 30, RelativeSizeAxes = Axes.X };
                        EnumDropdown.OnChange += () => Entry.Set(EnumDropdown.Selected);
                        if (Entry.Bindable != null)
                            SetEvent(nameof(EnumBindableChange));
                        container.Add(EnumDropdown);
                        break;
                    }
                    // Any other type is shown as plain text, and it still refreshes from the
                    // bindable if there is one.
                    container.Add(ReadOnlyText = new osu.Framework.Graphics.Sprites.SpriteText()
                    {
                        Text = Entry.Value?.ToString() ?? string.Empty,
                        Alpha = 0.5f,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        X = -10,
                    });
                    if (Entry.Bindable != null)
                        SetEvent(nameof(ReadOnlyTextBindableChange));
                    break;
            }
        }
    }

    private void SetEvent(string name)
    {
        // This builds an Action<ValueChangedEvent<T>> with T = Entry.Type, binds the named generic
        // handler to this instance, and passes it to BindValueChanged with runOnceImmediately
        // false. The handler therefore fires only on later changes. The name must be one of the
        // four handler methods below.
        var valueChangedEvent = typeof(osu.Framework.Bindables.ValueChangedEvent<>).MakeGenericType(Entry.Type);
        var actionType = typeof(Action<>).MakeGenericType(valueChangedEvent);
        var method = typeof(RegistryEntry).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.MakeGenericMethod(Entry.Type);
        var action = Delegate.CreateDelegate(actionType, this, method);
        Entry.Bindable!.GetType().GetMethod("BindValueChanged").Invoke(Entry.Bindable, [action, false]);
    }

    /// <summary>
    /// A wrong format such as "abc" for Int32, or a value out of range such as "99999999999",
    /// throws inside ChangeType and is reported by the catch. Assigning to a dynamic makes the
    /// Entry.Set overload resolve against the converted runtime type. If Set returns an Exception,
    /// it is shown with its stack trace and logged; otherwise the method returns quietly.
    /// </summary>
    private void ParseNumber<T>(NorlaRixTextBox textBox)
    {
        try
        {
            var value = Convert.ChangeType(textBox.Text, typeof(T));
            dynamic m = value;
            var exc = Entry.Set(m) as Exception;
            if (exc == null) return;
            Overlays.ShowMessage(exc.Message + "\n" + exc.StackTrace, Colour4.Red, source: Enums.NotificationSource.System);
            Logger.Error(exc, "While changing registery");
        }
        catch (Exception e)
        {
            Overlays.ShowMessage($"The value {textBox.Text} was incorrect, expected: {typeof(T).Name}", Colour4.Red, source: Enums.NotificationSource.System);
        }
    }

    private void UpdateIndicatorEffects()
    {
        // Clearing transforms cancels a fade in progress, so each change restarts the flash from
        // full alpha and fades out over 300 ms.
        UpdateIndicator.ClearTransforms();
        UpdateIndicator.Colour = GameColors.Secondary;
        UpdateIndicator.Alpha = 1;
        UpdateIndicator.FadeOut(300, Easing.Out);
    }
    private void ReadOnlyTextBindableChange<T>(osu.Framework.Bindables.ValueChangedEvent<T> e)
    {
        UpdateIndicatorEffects();
        // The text is replaced with the new value's string form.
        ReadOnlyText.Text = e.NewValue.ToString();
    }
    private void EnumBindableChange<T>(osu.Framework.Bindables.ValueChangedEvent<T> e)
    {
        UpdateIndicatorEffects();
        // The dropdown selection moves to the new value through ChangeSelectedSilently.
        EnumDropdown.ChangeSelectedSilently(e.NewValue);
    }
    private void BooleanBindableChange<T>(osu.Framework.Bindables.ValueChangedEvent<T> e)
    {
        UpdateIndicatorEffects();
        // The cast goes through object because T is generic. It holds because this handler is
        // bound only in the Boolean case.
        BooleanSwitch.State = (bool)(object)e.NewValue;
    }
    private void StringBindableChange<T>(osu.Framework.Bindables.ValueChangedEvent<T> e)
    {
        UpdateIndicatorEffects();
        // Both the numeric and the string editors use this handler, so the text box always shows
        // NewValue.ToString().
        StringTextBox.Text = e.NewValue.ToString();
    }
}
