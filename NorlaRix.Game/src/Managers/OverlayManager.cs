/*
 * Hosts alerts, stacked notifications, a toggleable registry window and yes/no dialogs over the
 * game. Work that adds children goes through Schedule, so it runs on the update thread. Each
 * ShowMessage call delays itself in 100 ms steps until messages are allowed and no blocking Player
 * screen is current. It then builds a Notification, keeps it newest-first in Notifications and,
 * once it reports ready, slides the older ones down below it. Only one alert and one yes/no dialog
 * are current at a time; a new one aborts or closes the one before.
 */
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.Overlays.Registry;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Extensions.EnumExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorlaRix.Game.Managers
{
    public partial class OverlayManager : Container
    {
        [Resolved]
        private GameBase GameBase { get; set; }
        [Resolved]
        private ModulesOverlay Modules { get; set; }
        public List<Notification> Notifications { get; } = new();

        private NotificationAlert _active;

        public OverlayManager()
        {
            RelativeSizeAxes = Axes.Both;
            Size = Vector2.One;
            Origin = Anchor.TopCentre;
            Anchor = Anchor.TopCentre;

            // AlwaysPresent keeps the container updated even while nothing in it is visible, so
            // scheduled work and key handling go on.
            AlwaysPresent = true;
        }

        public void ShowAlert(LocalisableString text, float duration = 5000, NotificationType type = NotificationType.Info)
        {
            // Only one alert is kept, so the previous one is aborted before it is replaced.
            _active?.Abort();

            _active = new NotificationAlert(text, duration, type);
            // The scheduled closure captures this local rather than _active. If another ShowAlert
            // or AbortAlert changes _active before the closure runs, this alert is still the one
            // that gets added.
            var alert = _active;

            _active.Parent?.Remove(_active, true);

            Schedule(() =>
            {
                Add(alert);
            });
        }

        private RegistryWindow RegistryWindow { get; set; }

        [BackgroundDependencyLoader]
        private void Load()
        {
            AddInternal(RegistryWindow = new RegistryWindow
            {
                Alpha = 0
            });
        }

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            base.OnKeyDown(e);

            // Any key other than Ctrl+F5 returns false so the event can reach other handlers.
            if (e.Key != Key.F5 || !e.ControlPressed) return false;
            // Flips the registry window between fully hidden and fully shown; returning true marks
            // the key as handled.
            RegistryWindow.Alpha = RegistryWindow.Alpha > 0 ? 0 : 1;

            return true;
        }

        public void AbortAlert()
        {
            _active?.Abort();
            // Clearing the field stops a later ShowAlert from aborting this alert a second time.
            _active = null;
        }

        internal void ShowMessage(LocalisableString text, Colour4 colour, float duration = 5000, Action action = null, NotificationSource source = NotificationSource.System, bool storeNotif = true)
        {
            Schedule(() =>
            {
                // Retries every 100 ms until messages are allowed and no live (non-replay) Player
                // screen is active, so gameplay is not interrupted.
                if (CanShowMessages && GameBase.ScreenManager.CurrentScreen is Player { IsReplay: true } or not Player) {} else
                {
                    // The false argument makes the delayed retry run once instead of repeating;
                    // each retry schedules its own successor if it is still blocked.
                    Scheduler.AddDelayed(() =>
                    {
                        this.ShowMessage(text, colour, duration, action, source, storeNotif);
                    }, 100, false);

                    return;
                }

                var notif = new Notification(source, text, duration, colour, action);

                notif.OnReady += () =>
                {
                    Schedule(() =>
                    {
                        // Older notifications stack under the new one with a 10 px gap. For a new
                        // one 50 high and older ones 40 and 60 high, they move to y 60 and 110.
                        float offset = notif.Height + 10;

                        foreach (Notification shown in Notifications)
                        {
                            // By the time it is ready, the new notification has already been
                            // inserted at the head of the list, so it is skipped here.
                            if (shown == notif) continue;

                            // A notification still sliding from an earlier arrival jumps to its
                            // end position before the new move starts.
                            shown.FinishTransforms();

                            shown.MoveToY(offset, 300, Easing.InOutCubic);

                            offset += shown.Height + 10;
                        }
                    });
                };

                Schedule(() =>
                {
                    Add(notif);
                });

                if (storeNotif)
                    Modules.NotifCenter.StoreNotif(notif);

                // When the notification is stored and the notification centre is open, it is still
                // added on screen but kept out of Notifications, so later arrivals do not restack
                // it.
                if (storeNotif && Modules.NotifCenter.IsShown) return;

                // Inserting at index 0 keeps the list newest-first, which matches the top-down
                // layout loop above.
                Notifications.Insert(0, notif);
            });
        }

        internal void ShowMessage(User user, Common.Server.Packets.Chat.Message message, float duration = 5000, Action action = null, bool storeNotif = true)
        {
            Schedule(() =>
            {
                // Unlike the system overload, any Player screen, replay or not, holds chat
                // messages back.
                if (CanShowMessages && GameBase.ScreenManager.CurrentScreen is not Player) {} else
                {
                    Scheduler.AddDelayed(() =>
                    {
                        this.ShowMessage(user, message, duration, action, storeNotif);
                    }, 100, false);

                    return;
                }

                var notif = new Notification(user, message.Content, duration, GameColors.Tertiary, action);

                if (message is Common.Server.Packets.Chat.PublicMessage pm)
                    notif.Channel = Modules.PelmerelNetwork.ChatView.Channels.Find(s => s.ChannelId == pm.ChannelID).Title;

                notif.OnReady += () =>
                {
                    Schedule(() =>
                    {
                        float offset = notif.Height + 10;

                        foreach (Notification shown in Notifications)
                        {
                            if (shown == notif) continue;

                            shown.FinishTransforms();

                            shown.MoveToY(offset, 300, Easing.InOutCubic);

                            offset += shown.Height + 10;
                        }
                    });
                };

                Schedule(() =>
                {
                    Add(notif);
                });

                if (storeNotif)
                    Modules.NotifCenter.StoreNotif(notif);

                // Chat notifications always join the stack, whether or not the notification centre
                // is open.
                Notifications.Insert(0, notif);
            });
        }

        public YesNoDialog? YesNoDialog { get; private set; }
        /// <summary>
        /// Both ShowMessage overloads check this gate; while it is false, their messages keep
        /// retrying every 100 ms.
        /// </summary>
        public bool CanShowMessages { get; set; }

        public async Task<bool> ShowYesNoDialog(LocalisableString title, LocalisableString description)
        {
            if (YesNoDialog is not null)
            {
                // Only one dialog is open at a time. An open one is answered "no" and closed, so
                // its waiting caller gets false.
                YesNoDialog.Result = false;
                Schedule(YesNoDialog.Close);
            }

            var diag = new YesNoDialog(title, description);

            YesNoDialog = diag;

            Schedule(() =>
            {
                GameBase.Add(diag);
            });

            // Polls every 100 ms until the dialog closes, then returns whatever Result it holds.
            while (diag.IsOpen)
                await Task.Delay(100);

            // The field is cleared only if no newer dialog has replaced this one in the meantime.
            if (YesNoDialog == diag)
                YesNoDialog = null;

            return diag.Result;
        }
    }
}
