/*
 * Groups timed notification drawables under one header (icon, title, count badge and clear button)
 * and animates them between a collapsed stack and an expanded list. AddEvent and RemoveEvent keep
 * InternalContainer and a parallel list of the same items in step. Reload then updates the count
 * and, on a later update, reapplies whichever layout Deployed selects. Two overlay boxes switch
 * the state: OpenBox covers the whole group and calls Open, CloseBox covers the header strip and
 * calls Close, and each toggle flips which box stays present. The clear button removes matching
 * notifications from the center's list and reloads the center.
 */
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.EnumExtensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Localisation;
using osu.Framework.Utils;
using osuTK;
using osuTK.Graphics;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using osu.Framework.Graphics.Sprites;
using System;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter
{
    public partial class DeployableContainer : Container, ITimedDrawable
    {
        /// <summary>
        /// Injected dependency used to reach the notification center, both for clearing and for
        /// closing sibling groups.
        /// </summary>
        [Resolved] private ModulesOverlay Modules { get; set; }

        /// <summary>
        /// True while items are laid out as a full list; Open and Close return early on a repeated
        /// call unless forced.
        /// </summary>
        public bool Deployed { get; set; } = false;
        public Drawable? Icon { get; set; }
        public LocalisableString Text { get; set; }

        public Container InternalContainer { get; set; }

        public BlockingBox CloseBox { get; set; }

        public BlockingBox OpenBox { get; set; }

        public SpriteText NotifCount { get; set; } = null!;
        public Box ClearBackground { get; set; } = null!;

        public bool IsDisposed
        {
            get
            {
                return base.IsDisposed;
            }
        }

        public FlexContainer ClearButton { get; set; }

        public bool HasTasks { get; set; }

        /// <summary>
        /// Parallel record of items added through AddEvent, typed as ITimedDrawable so Open and
        /// Close can sort by CreationTime.
        /// </summary>
        private readonly List<ITimedDrawable> _internalList = new();

        public DeployableContainer(Drawable icon, LocalisableString text)
        {
            Icon = icon;
            Text = text;

            AutoSizeAxes = Axes.Y;
            RelativeSizeAxes = Axes.X;

            // Children are built here in the constructor, so Icon and Text must already be
            // assigned before this call.
            Load();
        }

        /// <summary>
        /// Newest creation time among the children, e.g. children created at 100 and 250 give 250;
        /// First throws if InternalContainer is empty, and each child must implement ITimedDrawable
        /// for the cast.
        /// </summary>
        public long CreationTime => ((ITimedDrawable)InternalContainer.OrderByDescending(s => ((ITimedDrawable)s).CreationTime).First()).CreationTime;
        private void Load()
        {
            // Items start 50 units down, below the 40-unit header row.
            AddInternal(InternalContainer = new Container()
            {
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
                Y = 50,
            });
            

            AddInternal(new Container()
            {
                Size = new Vector2(40),
                X = 0,

                Masking = true,
                CornerRadius = 5,
                Children = new[]
                {
                    new Box{RelativeSizeAxes = Axes.Both, Colour = GameColors.Foreground2, Depth = 1 }.With(j => ClearBackground = j),
                    Icon
                },
            });

            AddInternal(new SpriteText()
            {
                Text = Text,
                Font = new("Varela", 30),
                Y = 20,
                Origin = Anchor.CentreLeft,
                X = 50,
            });

            bool limited = false;
            
            
            AddInternal(ClearButton = new FlexContainer
            {
                Masking = true,
                Height = limited ? 40 : 25,
                AutoSizeAxes = Axes.X,
                CornerRadius = 12.5f,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Y = limited ? 0f : 10,
                Alpha = 0f,
                Children = new Drawable[]
                {
                    new Box{RelativeSizeAxes = Axes.Both }
                    .With(j =>
                        {
                            j.Colour = Colour4.White.Opacity(.2f);
                            j.Depth = 1f;

                            // ClearBackground is assigned again here after the icon tile's box, so
                            // it ends up referring to this translucent button background, which
                            // the hover handlers below fade.
                            ClearBackground = j;
                        }),
                        NotifCount = new SpriteText{ Text = "0", Font = new("Varela", limited ? 35 : 20), Anchor = Anchor.CentreRight, Origin = Anchor.CentreRight, X = -35, Margin = new MarginPadding { Left = 10 }},
                        new SpriteIcon
                    {
                        Icon = FontAwesome.Solid.Times,
                        Size = new Vector2(limited ? 30 : 15),
                        Anchor = Anchor.CentreRight,
                        Origin = Anchor.CentreRight,
                        X = -10
                    },
                },
            });
            // Hover tints the button background to the primary colour at 20% opacity; losing hover
            // returns it to the white 20% it started with.
            ClearButton.OnHoverEvent +=
                _ =>
                    {
                            ClearBackground.FadeColour(GameColors.Primary.Opacity(.2f), 100);
                    };
            ClearButton.OnHoverLostEvent +=
                    _ =>
                    {
                        ClearBackground.FadeColour(Colour4.White.Opacity(.2f), 100);
                    };
            ClearButton.OnClickEvent +=
                _ =>
                    {
                        // Matches by equality between each notification's title and this group's
                        // Text, then lets the center rebuild from its list; this group's children
                        // are not touched directly here.
                        Modules.NotifCenter.NotifContainer.NotifList.RemoveAll(s => (LocalisableString)s.Title == Text);
                        Modules.NotifCenter.NotifContainer.Reload();
                    };
            // Full-size click target while collapsed: alpha 0 but AlwaysPresent, so it still takes
            // hover and clicks, and depth -1 puts it above the other children.
            AddInternal(OpenBox = new BlockingBox { RelativeSizeAxes = Axes.Both }
            .With(j =>
            {
                j.Masking = true;
                j.CornerRadius = 10;
                j.Colour = Color4.White.Opacity(.3f);
                j.Depth = -1f;
                j.AlwaysPresent = true;
                j.Alpha = 0;
            }));
        
            // Covers only the 430 by 40 header strip and starts not present, so it takes no input
            // until Open makes it present.
            AddInternal(CloseBox = new BlockingBox { Width = 430, Height = 40 }
            .With(j =>
            {
                j.Masking = true;
                j.CornerRadius = 10;
                j.Colour = Color4.White.Opacity(.3f);
                j.Depth = -1f;
                j.AlwaysPresent = false;
                j.Alpha = 0;
            }));

            OpenBox.OnClickEvent         += _ => Open();

            OpenBox.OnHoverEvent         += _ => OpenBox.FadeIn(100);
            OpenBox.OnHoverLostEvent     += _ => OpenBox.FadeOut(100);

            CloseBox.OnClickEvent        += _ => Close();

            CloseBox.OnHoverEvent        += _ => CloseBox.FadeIn(100);
            CloseBox.OnHoverLostEvent    += _ => CloseBox.FadeOut(100);
        }

        protected override bool OnHover(HoverEvent e)
        {
            return base.OnHover(e);
        }

        /// <summary>
        /// force lets Reload reapply the expanded layout even when Deployed is already true.
        /// </summary>
        protected void Open(bool force = false)
        {
            if (Deployed && !force)
                return;

            OpenBox.AlwaysPresent = false;
            CloseBox.AlwaysPresent = true;

            OpenBox.FadeOut(100);
            CloseBox.FadeOut(100);
            ClearButton.FadeIn(100);

            // Every other entry in the center's scroll content is closed, so opening one group
            // collapses the rest.
            Modules.NotifCenter.NotifContainer.ScrollableSection.ScrollContent.Where(s => s != this).ForEach(s => s.Close());

            Deployed = true;
            float offset = 0;

            // A lazy query, newest first, evaluated only when the scheduled action runs, so it
            // reflects _internalList at that time.
            var ordered = _internalList.OrderByDescending(s => s.CreationTime);
            // Items are stacked by DrawHeight plus a 10-unit gap, e.g. items 60 and 80 high land
            // at Y 0 and 70.
            Schedule(() =>
            {
                foreach (Drawable notif in ordered)
                {
                    notif.MoveToY(offset, 200, osu.Framework.Graphics.Easing.OutQuint);
                    notif.ScaleTo(new Vector2(1), 200, osu.Framework.Graphics.Easing.OutQuint);
                    notif.FadeIn(200, osu.Framework.Graphics.Easing.OutQuint);

                    offset += notif.DrawHeight + 10;
                }
            });
        }
        protected void Close(bool force = false)
        {
            // Also returns with at most one child, so a single notification is never collapsed
            // into a stack.
            if ((!Deployed && !force) || InternalContainer.Children.Count <= 1)
                return;
            Deployed = false;

            OpenBox.AlwaysPresent = true;
            CloseBox.AlwaysPresent = false;

            OpenBox.FadeTo(OpenBox.IsHovered ? 1 : 0, 100);
            CloseBox.FadeOut(100);
            ClearButton.FadeOut(100);

            float offset = 0;
            int index = 0;
            // Only items still inside InternalContainer are laid out, newest first.
            var ordered = _internalList.Where(s => InternalContainer.Contains((Drawable)s)).OrderByDescending(s => s.CreationTime);
            foreach (Drawable notif in ordered)
            {
                // Lower depth draws in front, so the newest item (depth 0) sits on top of older
                // ones.
                InternalContainer.ChangeChildDepth(notif, index);
                notif.MoveToY(offset, 200, osu.Framework.Graphics.Easing.OutQuint);
                // For index 0 to 5, scale is 1 - 0.06 × index and alpha 1 - 0.2 × index: index 2
                // gives 0.88 and 0.6, index 5 gives 0.7 and 0; from index 6 on, items shrink to
                // 0.6 and are hidden.
                if (index <= 5)
                {
                    notif.ScaleTo(new Vector2(1f - (index * .06f)), 200, osu.Framework.Graphics.Easing.OutQuint);
                    notif.FadeTo(1 - (index * .2f), 200, osu.Framework.Graphics.Easing.OutQuint);
                }
                else
                {
                    notif.ScaleTo(new Vector2(.6f), 200, osu.Framework.Graphics.Easing.OutQuint);
                    notif.FadeTo(0, 200, osu.Framework.Graphics.Easing.OutQuint);
                }

                // Uses Height rather than DrawHeight, shifting each item by 20% of it, e.g.
                // 60-high items peek out at Y 0, 12, 24.
                offset += notif.Height * .2f;
                index++;
            }
        }
        public void Reload()
        {
            // With zero or one child there is nothing to stack, so both toggle boxes are hidden
            // and stop taking input, and the group is treated as deployed with the clear button
            // shown.
            if (InternalContainer.Children.Count <= 1)
            {
                OpenBox.AlwaysPresent = false;
                CloseBox.AlwaysPresent = false;
                OpenBox.FadeOut(100);
                CloseBox.FadeOut(100);
                Deployed = true;
                ClearButton.Show();
            }
            // The badge shows the number of children in InternalContainer.
            NotifCount.Text = InternalContainer.Children.Count.ToString();

            // Deferred to a later update; Open(true) or Close(true) bypasses the Deployed guard,
            // while Close still returns early with one child or fewer, a case where the branch
            // above has already set Deployed.
            Schedule(() =>
            {
                if (Deployed)
                {
                    Open(true);
                }
                else
                {
                    Close(true);
                }
            });
        }

        /// <summary>
        /// The item must also be a Drawable for this cast; nothing here updates the count or
        /// layout, which Reload does.
        /// </summary>
        public void AddEvent(ITimedDrawable drawable)
        {
            InternalContainer.Add((Drawable)drawable);
            _internalList.Add(drawable);
        }

        public void RemoveEvent(ITimedDrawable drawable)
        {
            // Removed without disposing, so the item remains usable by whoever holds it.
            InternalContainer.Remove((Drawable)drawable, false);
            _internalList.Remove(drawable);
        }
    }
}
