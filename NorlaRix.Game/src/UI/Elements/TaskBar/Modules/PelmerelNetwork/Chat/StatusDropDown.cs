/*
 * A generic drop-down picker: a clickable header with a panel beneath it that lists labelled
 * values and opens and closes with input focus. Clicking the header moves focus onto the drop-down
 * or clears it. Gaining focus grows and fades in the panel, and losing focus shrinks and hides it.
 * Clicking an item calls ChangeSelected, which stores the value, clears focus so the panel closes,
 * and raises OnChange. Selected stays at its default value until an item is clicked.
 */
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;

public class StatusDropDown<T> : Container
{
    private readonly Dictionary<LocalisableString, T> _items;
    private readonly LocalisableString _title;

    /// <summary>
    /// Each key is the text shown for an entry, and its value is what Selected gets when that entry
    /// is picked.
    /// </summary>
    public StatusDropDown(Dictionary<LocalisableString, T> items,LocalisableString title)
    {
        _title = title;
        _items = items;
        Height = 50f;
    }

    public Header SelectedCont { get; set; }

    public T Selected { get; set; }

    /// <summary>
    /// Needed so the header's ChangeFocus(Parent) can give focus to this drop-down, which is what
    /// opens the panel.
    /// </summary>
    public override bool AcceptsFocus => true;

    private Container _available;
    public event Action OnChange;

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(SelectedCont = new Header(_title));
        // Anchored to the bottom of the drop-down but with a top-centre origin, so the closed
        // panel hangs just below the header with no height.
        _available = new Container
        {
            Masking = true,
            CornerRadius = 10,
            RelativeSizeAxes = Axes.X,
            Height = 0,
            Alpha = 0,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.TopCentre,
        };
        // The panel's first child, which is why the open height uses Children.Count - 1.
        _available.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Constants.GameColors.Background,
            Depth = 1f
        });

        // Items are bottom-anchored and step upward 40 units each: the first entry is at Y -5, the
        // second at -45, and the third at -85.
        var i = 0;
        foreach (var item in _items)
        {
            var stat = new Item<T>(item.Key, item.Value)
            {
                Y = -40 * i - 5f
            };
            stat.OnClickEvent += () =>
            {
                ChangeSelected(stat.Value);
            };
            _available.Add(stat);
            i++;
        }
        AddInternal(_available);
    }

    /// <summary>
    /// Clearing focus triggers OnFocusLost, so the panel closes before OnChange subscribers run.
    /// </summary>
    public void ChangeSelected(T value)
    {
        Selected = value;
        GetContainingInputManager().ChangeFocus(null);
        OnChange?.Invoke();
    }

    protected override void OnFocus(FocusEvent e)
    {
        // Opens to 40 units per item, not counting the background box: with 3 items the height is
        // 120, which covers the lowest item (-5 to -35) through the highest (-85 to -115).
        _available.TransformTo(nameof(_available.Height), (_available.Children.Count - 1) * 40f, 100, Easing.Out);
        _available.FadeIn(100);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        _available.TransformTo(nameof(_available.Height), 0f, 100, Easing.Out);
        _available.FadeOut(100);
    }

    /// <summary>
    /// The bar that is always visible, with a fixed title and a green border that turns white on
    /// hover.
    /// </summary>
    public class Header : Container
    {
        private Box _background;

        public LocalisableString Title { get; set; }

        public SpriteText Titlesprite { get; set; }

        internal Header(LocalisableString title)
        {
            Title = title;
            Masking = true;
            CornerRadius = 10;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            Height = 40f;

            RelativeSizeAxes = Axes.X;
            BorderColour = new Colour4(82,255,14,255);
            BorderThickness = 5f;
            AddInternal(_background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = new Colour4(8,25,1,200),
                Alpha = 0.8f,
                Depth = 1f
            });

            AddInternal(Titlesprite = new SpriteText
            {
                Text = Title,
                Font = new FontUsage("Varela",30),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Depth = -1
            });
        }

        protected override bool OnHover(HoverEvent e)
        {
            this.TransformTo(nameof(BorderColour), (ColourInfo)Colour4.White, 200);
            _background.FadeColour(new Colour4(10, 10, 10, 200), 200);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            // Restores the same border and background colours that Load set, so hovering leaves no
            // lasting change.
            this.TransformTo(nameof(BorderColour), (ColourInfo)new Colour4(82, 255, 14, 255), 200);
            _background.FadeColour(new Colour4(8, 25, 1, 200), 200);
            base.OnHoverLost(e);
        }

        /// <summary>
        /// Toggles focus on the owning drop-down (its parent) and reports whether the focus change
        /// succeeded as the click's handled result.
        /// </summary>
        protected override bool OnClick(ClickEvent e)
        {
            return Parent.HasFocus 
                ? GetContainingInputManager().ChangeFocus(null) 
                : GetContainingInputManager().ChangeFocus(Parent);
        }
    }

    /// <summary>
    /// One selectable row, 95% of the panel's width, that carries its value and raises OnClickEvent
    /// when clicked.
    /// </summary>
    public class Item<TItem> : Container
    {
        private Box _background;

        public LocalisableString Title { get; set; }

        public TItem Value { get; set; }

        internal Item(LocalisableString title, TItem item)
        {
            Title = title;
            Value = item;
            Masking = true;
            CornerRadius = 10;
            Anchor = Anchor.BottomCentre;
            Origin = Anchor.BottomCentre;

        }

        public event Action? OnClickEvent;

        [BackgroundDependencyLoader]
        private void Load()
        {
            RelativeSizeAxes = Axes.X;
            Width = 0.95f;
            Height = 30f;

            // Starts invisible, and hover fades it in as the highlight.
            AddInternal(_background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Constants.GameColors.Foreground4,
                Alpha = 0,
                Depth = 1f
            });

            AddInternal(new SpriteText
            {
                Text = Title,
                Font = new FontUsage("Varela",20),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 10f,
                Depth = -1
            });
        }

        protected override bool OnHover(HoverEvent e)
        {
            _background.FadeIn(100);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            _background.FadeOut(100);
        }

        /// <summary>
        /// Returning true marks the click as handled.
        /// </summary>
        protected override bool OnClick(ClickEvent e)
        {
            OnClickEvent?.Invoke();
            return true;
        }
    }
}
