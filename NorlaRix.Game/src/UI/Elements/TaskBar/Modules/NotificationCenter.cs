/*
 * A taskbar module that owns a NotificationMenu and opens and closes it together with the shared
 * ModulesOverlay background and date/time display. Show and Hide set IsShown, drive the menu and
 * schedule background fades. Hide fades the background only once no overlay button is active.
 * StoreNotif copies an incoming Notification into a NotifStruct for the menu, while StoreTask
 * defers to the drawable's scheduler. Load creates NotifContainer, so it has to run before Show,
 * Hide or any store call.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osuTK;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using osu.Framework.Graphics.Colour;
using osu.Framework.Localisation;
using osu.Framework.Threading;
using System;
using System.Linq;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules;

public partial class NotificationCenter : Container, ITaskbarModuleCustom
{
    [Resolved]
    private ModulesOverlay Modules { get; set; }

    public NotificationMenu NotifContainer { get; set; }
    public bool IsShown { get; private set; }

    public NotificationCenter()
    {
        // Width 500, and height relative to the parent, so the module spans its parent's full
        // height.
        Size = new Vector2(500, 1);
        RelativeSizeAxes = Axes.Y;

        Anchor = Anchor.CentreRight;
        Origin = Anchor.CentreRight;
    }

    public ITaskbarButton TaskbarButton { get; set; }

    public override void Show()
    {
        IsShown = true;
        NotifContainer.Show();

        Modules.DateTimeContainer.SetVisual(true);

        // Runs on the next update. ClearTransforms first cancels a pending FadeOut from an earlier
        // Hide so it cannot override this fade-in.
        Schedule(() =>
        {
            Modules.Background.ClearTransforms();
            Modules.Background.FadeIn(300);
        });
    }

    public override void Hide()
    {
        IsShown = false;
        NotifContainer.Hide();

        Schedule(() =>
        {
            // Fades the background only when no button in Modules.Buttons is Active, which keeps
            // it up while another module is open; the check runs at the next update, not when Hide
            // is called.
            if (Modules.Buttons.Where(s => s.Active).Count() == 0)
                Modules.Background.FadeOut(300);
        });

        Modules.DateTimeContainer.SetVisual(false);
    }

    public ITaskbarButton GetTaskbarButton()
    {
        return TaskbarButton ??= new Clock(this);
    }

    [BackgroundDependencyLoader]
    private void Load(IPlatformProvider platform)
    {
        // Scaled by 1.25 on non-desktop platforms and left at 1 on desktop.
        AddInternal(NotifContainer = new NotificationMenu()
        {
            Size = new Vector2(550, 800),
            OriginHeight = 800,
            Origin = Anchor.TopRight,
            Anchor = Anchor.TopRight,
            Y = 70,
            X = -10,
            Scale = new Vector2(platform.Platform == Enums.Platform.Desktop ? 1 : 1.25f),
            Children =
            [

            ]
        });

        // Deferred to the next update so the menu starts hidden without an animation.
        Schedule(() =>
        {
            NotifContainer.InstantHide();
        });
    }

    private void NIHide() => NotifContainer.InstantHide();

    public void StoreNotif(Notification notification)
    {
        var notif = new NotifStruct()
        {
            Text = notification.Text,
            OriginColour = notification.OriginColour,
            Source = notification.Source,
            User = notification.User,
            Channel = notification.Channel,
        };

        // Subscribes the notification's click handler to Action, which NotifStruct.Invoke later
        // calls; Invoke does nothing if Action is null.
        notif.Action += notification.OnClickEvent;

        // Stored right away on the calling thread, unlike StoreTask, which is scheduled.
        NotifContainer.StoreNotification(notif);
    }

    public void StoreTask(NorlaRixTask task)
    {
        Schedule(() =>
        {
            NotifContainer.StoreTask(task);
        });
    }

    public void Toggle()
    {
        if (IsShown) Hide();
        else Show();
    }

    protected override void Update()
    {
        base.Update();
    }

    public class NotifStruct
    {
        public NotifStruct() { }

        public LocalisableString Text { get; set; }
        public NotificationSource Source { get; set; }
        public Colour4 OriginColour { get; set; }
        public User User { get; set; }
        public string Channel { get; set; }
        public event Action Action;
        public void Invoke() => Action?.Invoke();
        /// <summary>
        /// Stamped with GameBase.UtcTime when the object is constructed.
        /// </summary>
        public long CreationTime { get; set; } = GameBase.UtcTime;
        /// <summary>
        /// With a User and a Channel, Name "pilot" and Channel "lobby" give "pilot (#lobby)". With
        /// a User and no channel, it gives the name, or "" if the name is null. With no User, it
        /// gives the Source enum name, which is null if Source is not a defined member.
        /// </summary>
        public string Title
        {
            get
            {
                string title;

                if (User != null)
                {
                    if (!string.IsNullOrEmpty(Channel))
                        title = User.Name + $" (#{Channel})";
                    else
                        title = User.Name ?? "";
                }
                else
                {
                    title = Enum.GetName(typeof(NotificationSource), Source);
                }

                return title;
            }
        }
    }
}
