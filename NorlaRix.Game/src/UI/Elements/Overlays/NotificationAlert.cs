/*
 * Shows a rounded toast that slides down from above the top centre, holds for a set time, then
 * slides back out and expires. The constructor only stores the text, duration and type. Load
 * builds the background, the wrapped text, a coloured accent bar and an icon, choosing the colour
 * and icon from the type. Once loading completes, one transform chain drives the toast's whole
 * lifetime. Abort can cut that chain short, and the shared _active flag lets Abort act only once.
 */
using System;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Overlays
{
    public class NotificationAlert : Container
    {
        private readonly float _duration;
        private readonly LocalisableString _text;
        private readonly NotificationType _type;
        private TextFlowContainer _sText;
        public SpriteIcon Icon { get; private set; }

#nullable enable

        /// <summary>
        /// The toast starts at Y -100, off-screen above the top edge, until the load-complete chain
        /// moves it in. Duration is in milliseconds and defaults to 5000.
        /// </summary>
        public NotificationAlert(LocalisableString text, float duration = 5000, NotificationType type = NotificationType.Info)
        {
            Anchor = Origin = Anchor.TopCentre;
            AutoSizeAxes = Axes.Both;
            Position = new Vector2(0, -100f);
            Alpha = 1;
            Masking = true;
            CornerRadius = 35;
            Depth = -1f;
            _duration = duration;
            _text = text;
            _type = type;
            // Keeps the toast present, so it stays updated and its transforms keep running even
            // when it cannot be seen.
            AlwaysPresent = true;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            AddInternal(new Box
            {
                Colour = GameColors.Background,
                RelativeSizeAxes = Axes.Both,
            });
            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Glow,
                Colour = Colour4.Black.Opacity(0.3f),
                Radius = 30,
            };

            // The text starts at X 80 so it clears the icon (X 10, 50 wide) and the accent bar at
            // X 70. MaximumSize caps the auto-sized text at 920 by 300.
            _sText = new TextFlowContainer(t =>
            {
                t.Font = new FontUsage(size: 50, family: "Varela");
            })
            {
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                Padding = new MarginPadding(10),
                Margin = new MarginPadding { Right = 10 },
                Depth = -1f,
                MaximumSize = new Vector2(920, 300),
                AutoSizeAxes = Axes.Both,
                Y = 5,
                X = 80,
            };

            _sText.AddText(_text);
            AddInternal(_sText);

            // Any type not matched here falls back to the Info colour, and the icon switch below
            // does the same.
            var colour = _type switch
            {
                NotificationType.Info => GameColors.Tertiary,
                NotificationType.Success => Colour4.Lime,
                NotificationType.Warning => GameColors.Secondary,
                NotificationType.Error => Colour4.Red,
                _ => GameColors.Tertiary
            };

            var icon = _type switch
            {
                NotificationType.Info => FontAwesome.Solid.InfoCircle,
                NotificationType.Success => FontAwesome.Solid.CheckCircle,
                NotificationType.Warning => FontAwesome.Solid.ExclamationCircle,
                NotificationType.Error => FontAwesome.Solid.TimesCircle,
                _ => FontAwesome.Solid.InfoCircle
            };

            AddInternal(new Box
            {
                Colour = colour,
                RelativeSizeAxes = Axes.Y,
                Width = 2,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Height = 0.8f,
                X = 70
            });

            AddInternal(Icon = new SpriteIcon
            {
                Icon = icon,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                Size = new Vector2(50),
                X = 10,
                Colour = colour
            });

            // The chain starts only after load, so the toast is in the hierarchy with a clock. For
            // a 5000 ms alert it runs a 300 ms slide to Y 100, then the scheduled flash, then a
            // 4900 ms hold, then a 100 ms slide back to -100, then expiry.
            OnLoadComplete += _ =>
            {
                this.MoveToY(100, 300, Easing.Out).Then().Schedule(() =>
                        {
                            // Skips the flash once Abort has run.
                            if (!_active) return;

                            switch (_type)
                            {
                                case NotificationType.Info:
                                case NotificationType.Success:
                                    Icon.FlashColour(Colour4.White, 500);
                                    break;

                                case NotificationType.Warning:
                                case NotificationType.Error:
                                    // Warning and Error repeat the flash about once a second over
                                    // the hold. For example, 5000 ms gives floor(5) - 1 = 4 extra
                                    // loops. Short durations still flash at least once.
                                    Icon.FlashColour(Colour4.White, 500, Easing.Out).Loop(500, Math.Max(1, (int)Math.Floor(_duration / 1000f) - 1));
                                    break;
                            }
                        }
                    ).Then().Delay(_duration - 100).Then()
                    .MoveToY(-100, 100).Then().Expire();
            };
        }

        /// <summary>
        /// Shared by the load-complete callback and Abort. Once it is false, the flash is skipped
        /// and further Abort calls do nothing.
        /// </summary>
        private bool _active = true;

        /// <summary>
        /// Clears transforms on the toast and its children, including any icon flash, and replaces
        /// them with a 300 ms drop to Y 133 plus a fade. Expire then removes the toast once those
        /// transforms end.
        /// </summary>
        internal void Abort()
        {
            if (_active)
            {
                _active = false;

                this.ClearTransforms(true);
                this.MoveToY(133, 300, Easing.Out);
                this.FadeOut(300);
                Expire();
            }
        }
    }
}
