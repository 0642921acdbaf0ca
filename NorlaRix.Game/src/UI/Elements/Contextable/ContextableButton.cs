/*
 * A context-menu row that shows a label, an optional icon and runs an action on click. Load builds
 * a background box, the icon at X 10 and the label at X 45. Once the label has loaded it widens
 * the active context menu so the label fits. Hover swaps the background colour only while Enabled.
 * A click schedules the subscribed action when Enabled and always closes the active menu.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using System;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Contextable
{
    public partial class ContextableButton : Container, IContextableItem, IHasTooltip
    {
        public Colour4 Colour { get; set; } = Colour4.White;

        public string Font { get; set; } = "Varela";

        [Resolved]
        private GameConfigManager GameConfigManager { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        /// <summary>
        /// The onClick action becomes a subscriber of OnClickEvent. The active flag is read once in
        /// Load to dim the icon and label to 0.4 alpha, so changing Enabled later does not restore
        /// their alpha, though it still gates hover and click.
        /// </summary>
        public ContextableButton(LocalisableString text, Action onClick = null, bool active = true,
            IconUsage? icon = null)
        {
            Text = text;
            Enabled = active;

            if (onClick != null)
                OnClickEvent += onClick;

            _iconUsage = icon;
        }

        public LocalisableString Text { get; set; }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Width 1 with relative X sizing makes the row span its parent's full width at a fixed
            // 40 units high.
            Height = 40;
            Width = 1;
            RelativeSizeAxes = Axes.X;
            // The background is more see-through (0.7) when the Shaders setting is on and nearly
            // opaque (0.95) when it is off.
            AddInternal(_background = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Alpha = GameConfigManager.Get<bool>(MainSettings.Shaders) ? 0.7f : 0.95f,
                Depth = 1,
            });

            _text = new SpriteText
            {
                Text = Text,
                X = 45,
                Font = new(Font, 30),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Alpha = Enabled ? 1 : 0.4f,
                Colour = Colour
            };

            if (_iconUsage != null)
            {
                AddInternal(new SpriteIcon
                {
                    Icon = _iconUsage.Value,
                    Size = new Vector2(20),
                    X = 10,
                    Alpha = Enabled ? 1 : 0.4f,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft
                });
            }

            // The label's width is only known after it has loaded, so the menu resize waits for
            // that and is scheduled onto this drawable's update. The menu only grows, never
            // shrinks: a 200-wide label makes a 180-wide menu 250 wide, which covers the 45-unit
            // offset plus a margin.
            _text.OnLoadComplete += delegate
            {
                Schedule(() =>
                {
                    if (GameBase.ActiveContextMenu != null && GameBase.ActiveContextMenu.Width < _text.Width + 50)
                        GameBase.ActiveContextMenu.Width = _text.Width + 50;
                });
            };
            AddInternal(_text);
        }

        private Box _background;
        private SpriteText _text;
        private readonly IconUsage? _iconUsage;

        public event Action OnClickEvent;

        /// <summary>
        /// Returns true even when disabled, so the hover is consumed either way.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
            if (Enabled)
                _background.Colour = GameColors.Foreground3;

            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            if (Enabled)
                _background.Colour = GameColors.Background;
        }

        public bool Enabled { get; set; }

        protected override bool OnClick(ClickEvent e)
        {
            // Schedule defers running the action to this drawable's next update instead of running
            // it inside the input handler.
            if (OnClickEvent != null && Enabled)
                Schedule(OnClickEvent);

            // The menu closes even for a disabled button or one with no action.
            GameBase.ActiveContextMenu?.Close();

            return base.OnClick(e);
        }

        public LocalisableString? TooltipText { get; set; }

        public LocalisableString? TooltipDesc { get; set; }

        public Drawable CustomTooltip { get; set; }
    }
}
