/*
 * Builds a notification panel that shows a clock, a group of running tasks and the stored
 * notifications grouped by title, all inside a vertical scroll area. StoreNotification and
 * StoreTask append to the public lists and schedule Reload, which rebuilds every group from those
 * lists. Clicking a notification removes it from NotifList and rebuilds the panel again. Update
 * then stacks the groups by hand every frame, with the task group first and the rest ordered by
 * CreationTime.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotificationCenter;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRix.Game.UI.Elements
{
    public class NotificationMenu : ddWindowContainer
    {
        /// <summary>
        /// Created once in Load and reused by every Reload. It is shown in the scroll area only
        /// while TaskList has entries.
        /// </summary>
        public DeployableContainer TaskContainer;

        public ScrollableSection<DeployableContainer> ScrollableSection { get; set; }

        public SpriteText Hour { get; set; }

        public ClickableText ClearText { get; set; }

        public List<NotifStruct> NotifList = new List<NotifStruct>();

        public List<ddTask> TaskList = new List<ddTask>();

        [BackgroundDependencyLoader]
        private void Load()
        {
            Hour = new SpriteText()
            {
                Font = new FontUsage("Varela", 60),
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                X = -20,
                Y = 20
            };
            AddInternal(Hour);

            ScrollableSection = new ScrollableSection<DeployableContainer>(Direction.Vertical)
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = 100,
                Width = 500,
                Height = 700
            };
            AddInternal(ScrollableSection);

            SpriteIcon TaskIcon = new SpriteIcon()
            {
                Icon = FontAwesome.Solid.Tasks,
                Size = new Vector2(30),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            };

            // Not added to the scroll area here; Reload places it there once TaskList is
            // non-empty.
            TaskContainer = new DeployableContainer(TaskIcon, "Running tasks");
            TaskContainer.HasTasks = true;
        }

        public void StoreNotification(NotifStruct notif)
        {
            internalNotif n = new internalNotif(notif.Text, notif.OriginColour, notif.Source, notif.Invoke)
            {
                CreationTime = notif.CreationTime
            };
            NotifList.Add(notif);
            // Schedule queues Reload on this drawable's scheduler, so the rebuild runs during its
            // update rather than inside this call.
            Schedule(Reload);
        }

        public void StoreTask(ddTask task)
        {
            TaskList.Add(task);
            Schedule(Reload);
        }

        public void Reload()
        {
            // Removing the task group without disposing it keeps the single TaskContainer instance
            // usable, while Clear drops every other group so it can be rebuilt.
            if (ScrollableSection.Contains(TaskContainer))
                ScrollableSection.Remove(TaskContainer, false);

            ScrollableSection.Clear();

            if (TaskList.Count > 0)
            {
                foreach (ddTask t in TaskList)
                {
                    // Tasks already inside the container are skipped, so repeated reloads don't
                    // add the same task twice. Tasks are not removed from it anywhere in this
                    // method.
                    if (!TaskContainer.InternalContainer.Contains(t))
                    {
                        TaskContainer.AddEvent(t);
                    }
                }

                TaskContainer.Reload();

                if (!TaskContainer.IsDisposed)
                    ScrollableSection.Add(TaskContainer);
            }

            // Each distinct Title becomes one collapsible group. For example, three notifications
            // titled A and one titled B give two groups, holding three entries and one entry.
            List<IGrouping<string, NotifStruct>> GroupNotif = NotifList.GroupBy(s => s.Title).ToList();

            foreach (var N in GroupNotif)
            {
                Drawable i3;

                // The group icon comes from the first notification in the group: a filling avatar
                // when it has a User, otherwise the icon for its Source.
                if (N.First().User != null)
                {
                    i3 = new DynamicAvatar(N.First().User)
                    {
                        RelativeSizeAxes = Axes.Both,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        FillMode = FillMode.Fill,
                    };
                }
                else
                {
                    i3 = new SpriteIcon()
                    {
                        Icon = Notification.GetIcon(N.First().Source).Icon,
                        Size = new Vector2(30),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre
                    };
                }

                DeployableContainer C = new DeployableContainer(i3, N.First().Title);

                foreach (var notif in N)
                {
                    internalNotif d = new internalNotif(notif.Text, notif.OriginColour, notif.Source, notif.Invoke);

                    // The constructor already subscribed notif.Invoke, so a click runs that action
                    // first. It then drops this entry from NotifList and rebuilds the whole panel.
                    d.OnClickEvent += () =>
                    {
                        NotifList.Remove(notif);
                        Reload();
                    };

                    d.CreationTime = notif.CreationTime;

                    C.AddEvent(d);
                }

                C.Reload();
                ScrollableSection.Add(C);
            }
        }

        protected override void Update()
        {
            // 24-hour clock, refreshed every frame.
            Hour.Text = DateTime.Now.ToString("HH:mm:ss");

            float PosAdvancement = 0;

            if (ScrollableSection.ScrollContent.Contains(TaskContainer))
                PosAdvancement += TaskContainer.Height + 10;

            // Positions are set every frame. Y starts below the task group plus a 10 gap, and each
            // group follows the previous group's height plus 10. For example, a task group 80 tall
            // puts the first group at 90, and if that group is 70 tall the next one goes at 170.
            // Larger CreationTime values sort first.
            foreach(var S in ScrollableSection.ScrollContent.OrderByDescending(s => s.CreationTime))
            {
                if (S == TaskContainer)
                    continue;

                S.Y = PosAdvancement;
                PosAdvancement = PosAdvancement + S.Height + 10;
            }

            base.Update();
        }
    }
}
