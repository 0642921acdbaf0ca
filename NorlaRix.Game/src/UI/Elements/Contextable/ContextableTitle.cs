/*
 * A non-interactive header row for a context menu, using the same background as ContextableButton.
 * Its label sits at X 10 and it widens the active menu to the label width plus 15. It has no hover
 * or click handling, and it accepts subscriptions to OnClickEvent but discards them.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using System;

namespace NorlaRix.Game.UI.Elements.Contextable
{
    public partial class ContextableTitle : Container, IContextableItem
    {
        public Colour4 Colour { get; set; } = Colour4.White;

        [Resolved]
        private GameConfigManager GameConfigManager { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        /// <summary>
        /// Enabled defaults to true and nothing in this class reads it.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public ContextableTitle(LocalisableString text)
        {
            Text = text;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            Height = 40;
            Width = 1;
            RelativeSizeAxes = Axes.X;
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
                X = 10,
                Font = new("Varela", 30),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Colour = Colour,
            };
            
            _text.OnLoadComplete += delegate
            {
                Schedule(() =>
                {
                    // When there is no active menu, the lifted comparison is false, so the
                    // assignment never touches null. For example, a 120-wide label grows a
                    // 100-wide menu to 135.
                    if (GameBase.ActiveContextMenu?.Width < _text.Width + 15)
                        GameBase.ActiveContextMenu.Width = _text.Width + 15;
                });
            };
            AddInternal(_text);
        }

        private Box _background;
        private SpriteText _text;

        /// <summary>
        /// The empty accessors satisfy the event member while dropping every subscriber, so a title
        /// never reacts to clicks.
        /// </summary>
        public event Action OnClickEvent
        {
            add { }
            remove { }
        }

        public LocalisableString Text { get; set; }
    }
}
