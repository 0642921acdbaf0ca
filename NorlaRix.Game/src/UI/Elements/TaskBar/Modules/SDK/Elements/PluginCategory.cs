/*
 * Shows a collapsible group of plugin rows under a header that holds an icon, a name, a tinted
 * background and a caret. Load builds the header and the row container, and every other member
 * that touches them relies on Load having run first. Clicking the header toggles between Extend
 * and Collapse, which animate the list height and rotate the caret, while hovering fades the
 * header background. AddPlugin and RemovePlugin position rows by hand in plugin-name order, then
 * resize the list only while it is extended, so a collapsed category stays closed when its
 * contents change.
 */
using System.Linq;
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using NorlaRix.Game.Constants;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using Direction = osu.Framework.Graphics.Direction;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Utils;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements
{
    public class PluginCategory : Container
    {
        public LocalisableString Name { get; }
        public IconUsage Icon { get; }

        public Colour4 IconColour { get; }

        public FlexContainer Header { get; private set; } = null!;

        public Container<PluginEntry> PluginList { get; private set; } = null!;
        public Box HeaderBG { get; private set; } = null!;

        public SpriteIcon ExtendedCaret { get; private set; } = null!;

        /// <summary>
        /// Starts true so rows added before any click make the list grow; the first header click
        /// therefore collapses it.
        /// </summary>
        public bool Extended { get; private set; } = true;

        /// <summary>
        /// Reused as the header corner radius, the caret offset, the list's top padding and the
        /// vertical gap between rows.
        /// </summary>
        public const float SPACING = 10f;

        public PluginCategory(IconUsage icon, LocalisableString name, Colour4 iconColour)
        {
            Icon = icon;
            Name = name;
            IconColour = iconColour;

            // Width follows the parent while height follows the children, so shrinking the list
            // shrinks the whole category.
            RelativeSizeAxes = Axes.X;
            AutoSizeAxes = Axes.Y;

        }

        [BackgroundDependencyLoader]
        private void Load()
        {

            // The header is 50 high, matching the list's Y of 50, so the rows begin directly below
            // it.
            Header = new FlexContainer
            {
                Height = 50,
                RelativeSizeAxes = Axes.X,
                Masking = true,
                CornerRadius = SPACING,
                Children = [
                    new SpriteIcon
                    {
                        // Depth -1 keeps the icon and the name in front of HeaderBG, which uses
                        // depth 1.
                        Icon = Icon,
                        Colour = IconColour,
                        Size = new(30f),
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                        X = SPACING,
                        Depth = -1,
                    },
                    new SpriteText
                    {
                        Text = Name,
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                        X = 50,
                        Font = new FontUsage("Varela", 30),
                        Depth = -1,
                   },
                   (HeaderBG = new Box
                   {
                       RelativeSizeAxes = Axes.Both,
                       Alpha = 0.1f,
                       Depth = 1,
                   }),
                   (ExtendedCaret = new SpriteIcon
                   {
                       Icon = FontAwesome.Solid.CaretUp,
                       Anchor = Anchor.CentreRight,
                       Origin = Anchor.Centre,
                       X = -SPACING * 2.5f,
                       Size = new(20)
                   })

                ]
            };

            Header.OnHoverEvent += HeaderOnHover;
            Header.OnHoverLostEvent += HeaderOnHoverLost;
            Header.OnClickEvent += (E) =>
            {
                // The Extended flag alone picks the direction, so repeated clicks alternate
                // between collapsing and extending.
                if (Extended) Collapse();
                else Extend();
                return;

            };

            AddInternal(Header);

            // Height is never set here, so the list starts at zero height and only grows when
            // AddPlugin resizes it; masking hides rows outside the current height while it
            // animates.
            AddInternal(PluginList = new Container<PluginEntry>
            {
                RelativeSizeAxes = Axes.X,
                Masking = true,
                Padding = new MarginPadding
                {
                    Left = 25f,
                    Top = SPACING
                },
                Y = 50,
            });


        }

        public void Extend()
        {

            // Returning early keeps a second call from restarting the same animation.
            if (Extended) return;
            Extended = true;

            // Height is rows times PluginEntry.HEIGHT plus one SPACING per row, covering the top
            // padding and the gaps between rows, e.g. 3 rows give 3 * (90 + 10) = 300.
            PluginList.ResizeHeightTo(PluginList.Count * (PluginEntry.HEIGHT + SPACING), 200, Easing.OutQuint);
            // Rotation 0 leaves the caret pointing up while open; Collapse turns it 180 degrees to
            // point down.
            ExtendedCaret.RotateTo(0, 200, Easing.OutQuint);

        }
        public void Collapse()
        {

            if (!Extended) return;
            Extended = false;

            PluginList.ResizeHeightTo(0, 200, Easing.OutQuint);
            ExtendedCaret.RotateTo(180, 200, Easing.OutQuint);

        }


        public void AddPlugin(PluginEntry entry)
        {

            PluginList.Add(entry);

            var startY = 0f;

            // Every add re-sorts all rows by plugin name and assigns explicit Y values, e.g. names
            // A, B, C in 90-high rows land at Y 0, 100 and 200.
            foreach (var scanned in PluginList.Children.OrderBy(s => s.Plugin.Name))
            {

                // FinishTransforms jumps any running move or fade to its end, so the new movement
                // starts from a settled position.
                scanned.FinishTransforms();
                if (scanned == entry)
                {
                    // The new row is placed directly in its slot and faded in, while existing rows
                    // slide to their new slots.
                    scanned.Y = startY;
                    scanned.FadeInFromZero(200, Easing.OutQuint);

                }
                else
                {
                    scanned.MoveToY(startY, 200, Easing.OutQuint);

                }
                startY += scanned.Height + SPACING;
            }


            // The resize runs later through Schedule and is skipped when collapsed, leaving a
            // closed list at height zero.
            Schedule(() =>
           {


               if (Extended) PluginList.ResizeHeightTo(PluginList.Count * (PluginEntry.HEIGHT + SPACING), 200, Easing.OutQuint);


           });
        }

        public void RemovePlugin(Models.SDK.Plugin plugin)
        {

            // A plugin with no row returns here, before First, which would throw when nothing
            // matches.
            if (PluginList.All(s => s.Plugin != plugin)) return;

            var entry = PluginList.First(s => s.Plugin == plugin);

            // disposeImmediately lets the removed row be disposed instead of kept alive.
            PluginList.Remove(entry, disposeImmediately: true);

            var startY = 0f;

            // The remaining rows are restacked from Y 0, so the removed row leaves no gap.
            foreach (var scanned in PluginList.Children.OrderBy(s => s.Plugin.Name))
            {

                scanned.FinishTransforms();

                scanned.MoveToY(startY, 200, Easing.OutQuint);


                startY += scanned.Height + SPACING;
            }

            Schedule(() =>
           {


               if (Extended) PluginList.ResizeHeightTo(PluginList.Count * (PluginEntry.HEIGHT + SPACING), 200, Easing.OutQuint);


           });


        }

        /// <summary>
        /// HeaderBG rises to 0.2 alpha on hover and HeaderOnHoverLost returns it to its resting
        /// 0.1.
        /// </summary>
        private void HeaderOnHover(HoverEvent _)
        {

            HeaderBG.FadeTo(0.2f, 200, Easing.OutQuint);
        }
        private void HeaderOnHoverLost(HoverLostEvent _)
        {

            HeaderBG.FadeTo(0.1f, 200, Easing.OutQuint);
        }
    }
}
