/*
 * Draws one plugin as a 90-high rounded row with an icon, its name, author and version, and
 * reports user actions back through events. The background alpha encodes state: 0.1 when idle, 0.2
 * when IsFocused is set and 0.3 while hovered, with hover taking precedence over focus. Hovering
 * also switches on scrolling in the three text containers, and losing hover switches it off. A
 * click raises OnClickEvent with the plugin, and a right mouse press opens a context menu whose
 * enable or disable action calls PluginManager directly while delete and store view are sent out
 * through events.
 */
using System;
using System.Collections.Generic;
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Sprites;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using osu.Framework.Input.Events;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osuTK.Input;
using NorlaRix.Game.Constants;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.Cursor;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements
{

    public partial class PluginEntry : Container
    {


        public Models.SDK.Plugin Plugin { get; }
        /// <summary>
        /// Resolved from the dependency tree during load, so it cannot be used before the row has
        /// loaded.
        /// </summary>
        [Resolved]
        private GameBase GameBase { get; set; } = null!;
        public Box Background { get; private set; } = null!;

        public PluginEntry(Models.SDK.Plugin plugin)
        {
            Plugin = plugin;

            // Using the shared constant keeps each row's height equal to the value PluginCategory
            // multiplies by when it sizes its list.
            Height = HEIGHT;
            RelativeSizeAxes = Axes.X;
        }

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {

            // Added first, so the icon and text added after it draw on top of it.
            AddInternal(Background = new Box() { RelativeSizeAxes = Axes.Both, Alpha = 0.1f });
            Masking = true;
            CornerRadius = 10f;
            // A 70-pixel icon box at X 10 leaves 10 pixels above and below it in the 90-high row;
            // its sprite falls back to SDK/default.png from the texture store when Plugin.Icon is
            // null.
            AddInternal(new Container()
            {
                Size = new(70),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 10,
                Masking = true,
                CornerRadius = 10f,
                Child = new Sprite
                {
                    RelativeSizeAxes = Axes.Both,
                    Texture = Plugin.Icon ?? textures.Get("SDK/default.png"),
                    FillMode = FillMode.Fit,
                }
            });
            // Title, author and version all sit at X 90 with width 260, to the right of the icon;
            // the title's bottom is 5 above the row's centre line, the author is centred on it,
            // and the version's top is 10 below it.
            AddInternal(TitleContainer = new AutoScrollContainer(Direction.Horizontal)
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.BottomLeft,
                X = 90,
                Y = -5,
                Width = 260,
                ResetOnDoScroll = true,
                DoScroll = false,
                AutoSizeAxes = Axes.Y,
                Child = new SpriteText()
                {
                    Text = Plugin.Name,
                    Font = new("Varela", 30),
                }
            });

            // Scrolling starts off and only OnHover turns it on, for all three containers
            // together.
            AddInternal(AuthorContainer = new(Direction.Horizontal)
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 90,
                Width = 260,
                AutoSizeAxes = Axes.Y,
                ResetOnDoScroll = true,
                DoScroll = false,
                Child = new SpriteText()
                {
                    Text = "by " + Plugin.Author,
                    Font = new("Varela", 20),
                    Colour = GameColors.Secondary
                }
            });
            AddInternal(VersionContainer = new AutoScrollContainer(Direction.Horizontal)
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.TopLeft,
                X = 90,
                Y = 10,
                Width = 260,
                ResetOnDoScroll = true,
                DoScroll = false,
                AutoSizeAxes = Axes.Y,
                Child = new SpriteText()
                {
                    Text = $"v{Plugin.Version}",
                    Alpha = 0.5f,
                    Font = new("Varela", 20),
                }
            });
        }

        protected override bool OnHover(HoverEvent e)
        {
            base.OnHover(e);

            // The hover alpha of 0.3 overrides the focus alpha of 0.2; OnHoverLost restores
            // whichever one applies.
            Background.FadeTo(0.3f, 100);
            VersionContainer.DoScroll = true;
            AuthorContainer.DoScroll = true;
            TitleContainer.DoScroll = true;

            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            base.OnHoverLost(e);

            // _isFocused decides whether the row falls back to 0.2 or to 0.1 alpha.
            Background.FadeTo(_isFocused ? 0.2f : 0.1f, 100);
            VersionContainer.DoScroll = false;
            AuthorContainer.DoScroll = false;
            TitleContainer.DoScroll = false;

        }
        protected override bool OnClick(ClickEvent e)
        {

            base.OnClick(e);
            // Sends the plugin to OnClickEvent subscribers; returning true marks the click as
            // handled.
            OnClickEvent?.Invoke(Plugin);



            return true;
        }

        protected override bool OnMouseDown(MouseDownEvent e)
        {

            base.OnMouseDown(e);

            // Only the right button opens the menu, but true is returned for every button, so each
            // press is handled here.
            if (e.Button == MouseButton.Right)
            {

                ShowContextualMenu(e.ScreenSpaceMousePosition);

            }

            return true;
        }

        private void ShowContextualMenu(Vector2 pos)
        {

            var items = new List<IContextableItem>()
            {
                new ContextableTitle(Plugin.Name),
            };

            // Disabled offers Enable, Enabled offers Disable, and any other state adds neither,
            // leaving only the delete and store buttons below the title.
            switch (Plugin.State)
            {
                case Enums.SDK.PluginState.Disabled:
                    items.Add(new ContextableButton(Localisation.Strings.Modules.PluginManagerStrings.EnablePlugin, () => PluginManager.Enable(Plugin), true, FontAwesome.Solid.ArrowUp));
                    break;
                case Enums.SDK.PluginState.Enabled:
                    items.Add(new ContextableButton(Localisation.Strings.Modules.PluginManagerStrings.DisablePlugin, () => PluginManager.Disable(Plugin), true, FontAwesome.Solid.ArrowDown));
                    break;
                default:
                    break;
            }


            // Delete and store view take no action here; they only invoke their events, so with no
            // subscriber the button does nothing.
            items.Add(new ContextableButton(Localisation.Strings.Modules.PluginManagerStrings.DeletePlugin, () => OnDelete?.Invoke(Plugin), true, FontAwesome.Solid.TrashAlt) { Colour = Colour4.Red });
            items.Add(new ContextableButton(Localisation.Strings.Modules.PluginManagerStrings.ViewOnStore, () => OnOpenInStoreView?.Invoke(Plugin), true, FontAwesome.Solid.Globe) { Colour = GameColors.TertiarySubtle });

            // The screen-space mouse position from OnMouseDown decides where the menu appears.
            GameBase.ShowContextMenu(items, pos);


        }

        [Resolved]
        private PluginManager PluginManager { get; set; } = null!;




        public event Action<Models.SDK.Plugin>? OnClickEvent;
        public event Action<Models.SDK.Plugin>? OnDelete;
        public event Action<Models.SDK.Plugin>? OnOpenInStoreView;

        public const float HEIGHT = 90;







        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                // An unchanged value returns early, so no fade is restarted.
                if (_isFocused == value) return;
                _isFocused = value;
                // While hovered, the 0.3 hover alpha stays in place; the new focus value takes
                // effect when OnHoverLost reads _isFocused.
                if (IsHovered) return;

                Background.FadeTo(value ? 0.2f : 0.1f, 100, Easing.None);
            }
        }

        public AutoScrollContainer TitleContainer { get; private set; } = null!;
        public AutoScrollContainer VersionContainer { get; private set; } = null!;
        public AutoScrollContainer AuthorContainer { get; private set; } = null!;

        private bool _isFocused;
    }



}
