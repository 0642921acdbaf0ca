/*
 * A notification-center panel that shows a live clock above a scrollable list of grouped
 * notifications, with running tasks in their own section at the top. StoreNotification and
 * StoreTask append to NotifList or TaskList and schedule Reload. Reload rebuilds the whole
 * displayed list from those two collections. It reuses a single task container across rebuilds and
 * creates one container per distinct notification title. Update runs each frame to refresh the
 * clock and stack the containers vertically, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models.Online;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Threading;
using SixLabors.ImageSharp;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.Utils;
using osu.Framework.Graphics.Effects;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter
{
    public partial class NotificationMenu : WindowContainer
    {
        public ScrollableSection<DeployableContainer> ScrollableSection { get; set; } = null!;
        public SpriteText Hour { get; set; } = null!;
        public ClickableText ClearText { get; set; } = null!;
        // Management properties
        public DeployableContainer TaskContainer { get; set; } = null!;
        /// <summary>
        /// The source of truth for notifications: Reload rebuilds the displayed cards from it, and
        /// clicking a card removes its entry.
        /// </summary>
        public List<NotificationCenter.NotifStruct> NotifList { get; set; } = new();
        public List<NorlaRixTask> TaskList { get; set; } = new();
        [Resolved]
        private TextureStore Textures { get; set; } = null!;

        [BackgroundDependencyLoader]
        private new void Load()
        {
            AddInternal(Hour = new SpriteText
            {

                Font = new FontUsage("Varela", 60),
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                X = -20,
                Y = 20
            });
            AddInternal(ScrollableSection = new ScrollableSection<DeployableContainer>(Direction.Vertical)
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = 100,
                Width = 500,
                Height = 700,
            });
            var icon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Tasks,
                Size = new(30),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            };
            // Created once and reused by every Reload; it only enters the list when TaskList has
            // entries.
            TaskContainer = new DeployableContainer(icon, "Running tasks")
            {
                HasTasks = true,
            };
        }
        public void StoreNotification(NotificationCenter.NotifStruct notif)
        {
            InternalNotif internalNotif = new(notif.Text, notif.OriginColour, notif.Source, notif.Invoke)
            {
                CreationTime = notif.CreationTime
            };
            NotifList.Add(notif);
            // Scheduling defers the rebuild to the drawable's update thread rather than running it
            // on the caller's.
            Schedule(Reload);
        }
        public void StoreTask(NorlaRixTask task)
        {
            TaskList.Add(task);
            Schedule(Reload);
        }
        public void Reload()
        {
            // The task container is reused, so it is detached first, passing false, before Clear
            // empties the section.
            if (ScrollableSection.Contains(TaskContainer))
            {
                ScrollableSection.Remove(TaskContainer, false);
            }
            ScrollableSection.Clear();
            if (TaskList.Count > 0)
            {
                // Only tasks not already in the container are added, so repeated reloads do not
                // duplicate them.
                foreach (NorlaRixTask task in TaskList.Where(task => !TaskContainer.InternalContainer.Contains(task)))
                {
                    TaskContainer.AddEvent(task);
                }
                TaskContainer.Reload();
                // The container is added back only while it is not disposed after its own Reload.
                if (!TaskContainer.IsDisposed) ScrollableSection.Add(TaskContainer);
            }
            // Notifications sharing a Title share one container. For example, two titled A and one
            // titled B produce two containers, the first holding two cards. The group's first item
            // decides the icon.
            foreach (DeployableContainer deployableContainer in NotifList.GroupBy(s => s.Title).ToList().Select(grouping =>
            {
                Drawable icon;
                // A group whose first item has a user shows that user's avatar, loaded
                // asynchronously with a default fallback. The loader's result is passed to
                // Schedule so that it runs on the update thread.
                if (grouping.First().User != null)
                {
                    icon = new Sprite
                    {
                        RelativeSizeAxes = Axes.Both,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        FillMode = FillMode.Fill
                    };
                    ((Sprite)icon).LoadAsyncSprite(Textures, ApiUris.UserAvatar(grouping.First().User!.ID), AssetsConstants.DefaultAvatar, 100)
                        .ContinueWith(s => Schedule(s.Result));
                }
                else
                {
                    // Otherwise the icon comes from the first item's notification source.
                    icon = new SpriteIcon
                    {
                        Icon = Notification.GetIcon(grouping.First().Source).Icon,
                        Size = new(30),
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre
                    };
                }
                DeployableContainer deployableContainer = new(icon, grouping.First().Title);
                foreach (NotificationCenter.NotifStruct notif in grouping)
                {
                    InternalNotif internalNotif = new(notif.Text, notif.OriginColour, notif.Source, notif.Invoke);
                    // This handler is added after the constructor subscribes notif.Invoke, so the
                    // notification's own action runs first, then the entry is dropped and the list
                    // rebuilt.
                    internalNotif.OnClickEvent += () =>
                    {
                        NotifList.Remove(notif);
                        Reload();
                    };
                    internalNotif.CreationTime = notif.CreationTime;
                    deployableContainer.AddEvent(internalNotif);
                }
                return deployableContainer;
            }))
            {
                deployableContainer.Reload();
                ScrollableSection.Add(deployableContainer);
            }
        }

        protected override void Update()
        {
            Hour.Text = DateTime.Now.ToString("HH:mm:ss");
            // Stacks containers top-down with a 10-unit gap. If the task container is 80 tall, the
            // others start at 90, and a following container 150 tall puts the next one at 250.
            var y = 0F;
            if(ScrollableSection.ScrollContent.Contains(TaskContainer))
            {
                y += TaskContainer.Height + 10F;
            }
            // Containers with the newest CreationTime come first. The task container is skipped
            // because its height was already reserved at the top.
            foreach (var deployableContainer in
                     ScrollableSection.ScrollContent.OrderByDescending(s => s.CreationTime))
            {
                if (deployableContainer != TaskContainer)
                {
                    deployableContainer.Y = y;
                    y += deployableContainer.Height + 10;
                }
            }
            base.Update();
        }
    }
}
