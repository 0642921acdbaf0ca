/*
 * Draws a 60-unit square button with rounded corners, showing an icon over a transparent box, and
 * keeps track of whether it is selected. The icon sits at half opacity and becomes fully opaque
 * when selected. The box's opacity shows the state: 0 when idle, 0.2 when selected and 0.4 when
 * hovered, with hover taking precedence. SetActive and OnHoverLost each check the other state so
 * the right level comes back. A click runs the action passed to the constructor.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using System;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.elements
{
    public class IconButton : Container, IHasTooltip
    {
        public IconUsage Icon { get; private set; }
        public View View { get; init; }

        public event Action OnClickEvent;

        // IHasTooltip
        public string TooltipText { get; set; }
        public string TooltipDesc { get; set; }
        public Drawable CustomTooltip => null;

        public Box Background { get; private set; }
        public SpriteIcon SpriteIcon { get; private set; }

        public bool IsSelected { get; private set; }

        public IconButton(IconUsage icon, Action action)
        {
            Width = Height = 60;
            Icon = icon;
            OnClickEvent += action;
        }

        [BackgroundDependencyLoader]
        private void load()
        {
            Masking = true;
            CornerRadius = 10;

            // Depth -1 draws the icon above the background box, even though the box is added
            // afterwards.
            AddInternal(SpriteIcon = new SpriteIcon
            {
                Anchor = osu.Framework.Graphics.Anchor.Centre,
                Origin = osu.Framework.Graphics.Anchor.Centre,
                Icon = Icon,
                Size = new Vector2(30),
                Depth = -1,
                Alpha = 0.5f,
            }
            );

            AddInternal(Background = new Box
            {
                RelativeSizeAxes = osu.Framework.Graphics.Axes.Both,
                Alpha = 0,
            });
        }

        /// <summary>
        /// Needs load to have run first, since Background and SpriteIcon are only created there.
        /// </summary>
        public void SetActive(bool active)
        {
            // While hovered, the 0.4 highlight stays; OnHoverLost later applies the selected or
            // idle level from IsSelected.
            if (!IsHovered)
                Background.FadeTo(active ? 0.2f : 0, 200, osu.Framework.Graphics.Easing.Out);

            IsSelected = active;
            SpriteIcon.FadeTo(active ? 1f : .5f, 200, osu.Framework.Graphics.Easing.Out);
        }

        protected override bool OnHover(HoverEvent e)
        {
            Background.FadeTo(0.4f, 200, osu.Framework.Graphics.Easing.Out);

            base.OnHover(e);
            // Returning true marks the hover as handled.
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            base.OnHoverLost(e);
            if (IsSelected)
                Background.FadeTo(0.2f, 200, osu.Framework.Graphics.Easing.Out);
            else
                Background.FadeTo(0, 200, osu.Framework.Graphics.Easing.Out);
        }

        protected override bool OnClick(ClickEvent e)
        {
            OnClickEvent.Invoke();
            return base.OnClick(e);
        }
    }
}
