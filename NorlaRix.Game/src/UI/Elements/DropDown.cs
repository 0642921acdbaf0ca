/*
 * Builds a collapsible selector: a header shows the label of the selected value, and a panel below
 * lists every other item, and clicking one selects it. Items maps display labels to values. Load
 * builds the header and panel, and ReloadSubmenu rebuilds the rows whenever the selection changes.
 * Focus drives opening: a header click gives this control focus, OnFocus grows the panel and turns
 * the caret, and OnFocusLost collapses it. With a FrameworkSetting, Load fills Items from the enum
 * names of T and keeps Selected in step with that setting both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements;

public partial class DropDown<T> : Container
{
    /// <summary>
    /// Set only by the FrameworkSetting constructor; it tells Load to take Items and Selected from
    /// the config manager instead of from constructor arguments.
    /// </summary>
    private readonly bool                                    _framework;
    private readonly FrameworkSetting                        _frameworkSetting;
    private          Container<Drawable>                     _available;
    [Resolved]
    private          FrameworkConfigManager                  FrameworkConfigManager { get; set; }
    /// <summary>
    /// Assigning this directly refreshes neither the title nor the list; ChangeSelected and
    /// ChangeSelectedSilently do both.
    /// </summary>
    public           T                                       Selected               { get; set; }
    public           SpriteText                              Title                  { get; set; }
    /// <summary>
    /// Caps the list height; rows past it are reached by scrolling SubMenu.
    /// </summary>
    public           float                                   MaxHeight              { get; set; } = 300;
    public           AutoScrollContainer                     AutoScrollContainer    { get; private set; }
    /// <summary>
    /// Overwritten in Load with the Height at that moment (50 from every constructor unless changed
    /// before load); every header and row size is derived from it.
    /// </summary>
    public           float                                   HeaderHeight           { get; set; }
    public           ScrollableSection                       SubMenu                { get; set; }
    public           FlexContainer                           Header                 { get; set; }
    public           SpriteIcon                              Caret                  { get; set; }
    public override  bool                                    AcceptsFocus           => true;
    public           Colour4                                 HeaderColour           { get; set; } = GameColors.Foreground4;
    /// <summary>
    /// Keys are the shown labels; lookups by value take the first key whose value matches under
    /// EqualityComparer&lt;T&gt;.Default.
    /// </summary>
    public           Dictionary<LocalisableString, T>        Items                  { get; set; }
    public           Colour4                                 BackgroundColour       { get; set; } = Colour4.Black;
    /// <summary>
    /// Raised once per list row after that row has loaded, with the row container and its value, so
    /// owners can add to each row.
    /// </summary>
    public event Action<FlexContainer, T>? SubmenuCreationParameters;

    public DropDown(Dictionary<LocalisableString, T> items, T selected)
    {
        Selected    = selected;
        Items       = items;
        this.Height = 50;
    }

    public DropDown(Dictionary<string, T> items, T selected)
    {
        Selected = selected;
        Items = items.ToDictionary(
            x => new LocalisableString(x.Key),
            x => x.Value);
        this.Height = 50;
    }

    /// <summary>
    /// Items and Selected stay unset until Load, which fills them from Enum.GetValues(typeof(T)),
    /// so T must be the enum type of this setting.
    /// </summary>
    public DropDown(FrameworkSetting setting)
    {
        _frameworkSetting = setting;
        _framework        = true;
        this.Height       = 50;
    }

    /// <summary>
    /// Raised only by ChangeSelected, after Selected, the title and the list are already updated.
    /// </summary>
    public event Action? OnChange;

    private bool Equals(T x, T y)
    {
        return EqualityComparer<T>.Default.Equals(x, y);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        if (_framework)
        {
            Selected = FrameworkConfigManager.Get<T>(_frameworkSetting)!;
            Items    = new Dictionary<LocalisableString, T>();
            foreach (var name in Enum.GetValues(typeof(T)))
                Items.Add((LocalisableString)Enum.GetName(typeof(T), name), (T)name);
            // The setting's change handler uses ChangeSelectedSilently rather than
            // ChangeSelected, so an outside change updates the display without firing OnChange
            // and writing the value straight back.
            FrameworkConfigManager.GetBindable<T>(_frameworkSetting).ValueChanged += a =>
            {
                ChangeSelectedSilently(FrameworkConfigManager.Get<T>(_frameworkSetting)!);
            };
            // Writes a user selection back to the setting; the ValueChanged handler above then
            // calls ChangeSelectedSilently, which does not raise OnChange again, so no loop forms.
            OnChange += () =>
            {
                FrameworkConfigManager.SetValue(_frameworkSetting, Selected!);
            };
        }

        // AutoSizeAxes on Y lets the control's height follow the header plus the opened panel from
        // here on.
        HeaderHeight = this.Height;

        AutoSizeAxes = Axes.Y;

        // First throws if no item carries the Selected value, so Selected must be one of the item
        // values before load.
        var title = Items.First(s => Equals(s.Value, Selected)).Key;

        Header = new FlexContainer
        {
            Masking        = true,
            CornerRadius   = 5,
            RelativeSizeAxes = Axes.X,
            Height         = HeaderHeight
        };
        Header.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour           = HeaderColour
        });
        //create hoverbox
        var hoverBox = new Box
        {
            Colour = Colour4.White.Opacity(0.1f),
            Depth  = -1,
            Alpha  = 0,
            RelativeSizeAxes = Axes.Both
        };
        Header.Add(hoverBox);
        // The width leaves room for the caret area: with HeaderHeight 50, 50 * 0.6 / 2 = 15, so 20
        // + 15 = 35 px are reserved. DrawWidth is read once here, so later resizes do not change
        // it.
        AutoScrollContainer = new AutoScrollContainer(Direction.Horizontal)
        {
            X = 1,
            Height = HeaderHeight * .6f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Depth  = 0,
            Width = DrawWidth - (20 + HeaderHeight * .6f / 2),
            ResetOnDoScroll = true,
            DoScroll = false
        };
        Header.Add(AutoScrollContainer);
        // The title scrolls only while the header is hovered.
        Header.OnHoverEvent += _ =>
        {
            AutoScrollContainer.DoScroll = true;
        };
        Header.OnHoverLostEvent += _ => 
        {
            AutoScrollContainer.DoScroll = false;
        };
        AutoScrollContainer.Add(Title = new SpriteText
        {
            Text   = title,
            Font   = new FontUsage("Varela", HeaderHeight * .6f),
            Margin = new MarginPadding { Horizontal = 14 }
        });
        // Depth -0.5 draws these shading boxes in front of the title (depth 0) but behind the
        // hover box and caret (depth -1). This one fades the title out just left of the caret
        // area.
        Header.Add(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width            = 40,
            X                = -(20 + HeaderHeight * .6f / 2),
            Anchor           = Anchor.CentreRight,
            Origin           = Anchor.CentreRight,
            Colour           = ColourInfo.GradientHorizontal(HeaderColour.Opacity(0), HeaderColour),
            Depth            = -.5f
        });
        // Fades the title in at the left edge.
        Header.Add(new Box
        {
            RelativeSizeAxes  = Axes.Y,
            Width = 15,
            Depth = -.5f,
            Colour = ColourInfo.GradientHorizontal(HeaderColour, HeaderColour.Opacity(0))
        });
        // Solid block under the caret, the same width as the space reserved from the title's
        // scroll area.
        Header.Add(new Box
        {
            RelativeSizeAxes = Axes.Y,
            Width            = 20 + HeaderHeight * .6f / 2,
            Anchor           = Anchor.CentreRight,
            Origin           = Anchor.CentreRight,
            Colour           = HeaderColour,
            Depth            = -.5f
        });
        Header.Add(Caret = new SpriteIcon
        {
            Icon   = FontAwesome.Solid.CaretLeft,
            Size   = new Vector2(HeaderHeight * .6f) / 2,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.Centre,
            X      = -20,
            Depth = -1
        });
        // Clicking only requests focus; the open animation lives in OnFocus, and the panel closes
        // when focus moves elsewhere.
        Header.OnClickEvent += _ => { GetContainingInputManager()!.ChangeFocus(this); };
        Header.OnHoverEvent += _ => { hoverBox.FadeIn(100); };
        Header.OnHoverLostEvent += _ => { hoverBox.FadeOut(100); };
        AddInternal(Header);
        // The panel starts at zero height. Its top margin of HeaderHeight - 10 (40 for a height of
        // 50) tucks it 10 px under the header, and Depth 1 draws it behind.
        AddInternal(_available = new Container
        {
            Masking          = true,
            CornerRadius     = 5,
            RelativeSizeAxes = Axes.X,
            Height           = 0,
            Depth            = 1,
            Anchor           = Anchor.BottomCentre,
            Origin           = Anchor.BottomCentre,
            Margin           = new MarginPadding
            {
                Top = HeaderHeight - 10
            }
        });

        _available.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour           = BackgroundColour,
            Depth            = 1
        });

        // Y = 15 pushes the rows below the part hidden under the header; OnFocus adds the same 15
        // to the opened height.
        _available.Add(
            SubMenu = new ScrollableSection(Direction.Vertical)
            {
                RelativeSizeAxes = Axes.X,
                Depth            = -1,
                Y                = 15,
                ClampExtension   = 0
            });
        // Rows are built after load because their width uses DrawWidth.
        OnLoadComplete += _ => { ReloadSubmenu(); };
    }

    /// <summary>
    /// Clears the rows and stacks one row per item except the selected one, each row h tall with a
    /// 5 px gap.
    /// </summary>
    public void ReloadSubmenu()
    {
        SubMenu.Clear();
        var subMenuItems = Items.Where(s => !Equals(s.Value, Selected)).ToList();

        float v = 0;

        // Row height is HeaderHeight - 10 but at least 20; for 50 that gives rows 40 tall, a 45 px
        // pitch and a 30 px font.
        float h = Math.Max(HeaderHeight - 10, 20);

        foreach (var kvp in subMenuItems)
        {
            var cont = new FlexContainer
            {
                Y            = v,
                Height       = h,
                RelativeSizeAxes = Axes.X,
                Width = DrawWidth - 20,
                X            = 5,
                Masking      = true,
                CornerRadius = 5
            };

            // kvp is a fresh variable each iteration, so each row reports its own value.
            cont.OnLoadComplete += _ => {SubmenuCreationParameters?.Invoke(cont, kvp.Value);};

            var bg = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour           = Colour4.White.Opacity(0.1f),
                Depth            = 1,
                Alpha            = 0
            };
            cont.Add(bg);
            cont.Add(new SpriteText
            {
                Text   = kvp.Key,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Font   = new FontUsage("Varela", h - 10),
                X      = 5
            });
            cont.OnHoverEvent += _ => { bg.FadeIn(100); };
            cont.OnHoverLostEvent += _ => { bg.FadeOut(100); };
            // Selecting rebuilds the whole list, removing the clicked row, and raises OnChange.
            cont.OnClickEvent += _ => { ChangeSelected(kvp.Value); };
            v += h + 5;
            SubMenu.Add(cont);
        }

        // v includes the gap after the last row. For example 3 rows give 135; with the default
        // MaxHeight of 300, 7 rows (315) are cut to 300.
        SubMenu.Height = Math.Min(MaxHeight, v);
    }

    public void ChangeSelected(T value)
    {
        ChangeSelectedSilently(value);
        OnChange?.Invoke();
    }

    /// <summary>
    /// Returning true marks clicks on the control as handled so they do not reach drawables
    /// beneath.
    /// </summary>
    protected override bool OnClick(ClickEvent e)
    {
        base.OnClick(e);
        return true;
    }

    public void ChangeSelectedSilently(T value)
    {
        Selected = value;
        // Unlike Load's First, FirstOrDefault does not throw when the value is missing; the title
        // then gets the default key.
        Title.Text = Items.FirstOrDefault(s => Equals(s.Value, value)).Key;

        // Rebuilding drops the new value from the list and brings the previous one back.
        ReloadSubmenu();
    }

    protected override void OnFocus(FocusEvent e)
    {
        // Opened height is the list height plus the 15 px row offset, read when focus arrives.
        _available.ResizeHeightTo(SubMenu.Height + 15, 100, Easing.Out);
        Caret.RotateTo(-90, 100, Easing.Out);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        _available.ResizeHeightTo(0, 100, Easing.Out);
        Caret.RotateTo(0, 100, Easing.Out);
    }
}
