/*
 * A rounded notification card, 500 wide, whose height follows its wrapped text, with a small dot
 * at its left edge in the origin colour. Hovering stretches the dot into a 30-tall bar and
 * lightens the background. A click raises OnClickEvent, whose first subscriber is the action
 * passed to the constructor, and consumes the event. One constructor takes plain text and a
 * source; the other takes a chat user and message and sets the source to Chat.
 */
using NorlaRix.Common.Constants;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Chat;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;
using SixLabors.ImageSharp;
using System;

namespace NorlaRix.Game.UI.Elements
{
    public class internalNotif : Container, ITimedDrawable
    {
        public CircularContainer Separator { get; private set; }

        public event Action OnClickEvent;

        public event Action OnReady;

        private Box background;

        protected string InternalText;

        protected Colour4 OriginColour;

        public NotificationSource Source;

        public User User;

        public string Channel;

        /// <summary>
        /// Neither constructor sets it, so it stays 0 unless the caller assigns it, as
        /// NotificationMenu does after construction.
        /// </summary>
        public long CreationTime { get; set; }

        public internalNotif(string _text, Colour4 _colour, NotificationSource source, Action action)
        {
            InternalText = _text;
            OriginColour = _colour;
            OnClickEvent += action;

            Masking = true;
            Source = source;
            CornerRadius = 10;
            Anchor = Anchor.TopCentre;
            Size = new Vector2(500, 70);
            Origin = Anchor.TopCentre;
            // AutoSizeAxes on Y makes the height follow the children, so 70 is only a starting
            // value while the width stays fixed at 500.
            AutoSizeAxes = Axes.Y;
        }

        public internalNotif(User user, Message message, Colour4 _colour, Action action)
        {
            InternalText = message.Content;
            OriginColour = _colour;
            OnClickEvent += action;

            Masking = true;
            Source = NotificationSource.Chat;
            User = user;
            CornerRadius = 10;
            Anchor = Anchor.TopCentre;
            Size = new Vector2(500, 70);
            Origin = Anchor.TopCentre;
            AutoSizeAxes = Axes.Y;
        }

        /// <summary>
        /// Relies on load having already created Separator and background. Returning true keeps the
        /// hover from reaching drawables underneath.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
            Separator.ResizeHeightTo(30, 100, Easing.Out);
            background.FadeColour(GameColors.Foreground3, 100);
            return true;
        }

        protected override void OnHoverLost(HoverLostEvent e)
        {
            Separator.ResizeHeightTo(10, 100, Easing.Out);
            background.FadeColour(GameColors.Foreground2, 100);
        }

        protected override bool OnClick(ClickEvent e)
        {
            OnClickEvent?.Invoke();
            return true;
        }

        [BackgroundDependencyLoader]
        private void load()
        {
            // Assigning InternalChild replaces any existing children. Depth 1 keeps the background
            // behind the text and dot, which have depth 0.
            InternalChild = background = new Box()
            {
                Colour = GameColors.Foreground2,
                Depth = 1,
                RelativeSizeAxes = Axes.Both,
            };

            AddInternal(new TextFlowContainer(t => t.Font = new FontUsage("Varela", 25))
            {
                Padding = new MarginPadding() { Top = 20, Bottom = 20, Left = 30, Right = 10 },
                Text = InternalText,
                AutoSizeAxes = Axes.Y,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                RelativeSizeAxes = Axes.X,
                Depth = 0
            });

            // Centred vertically on the card, so the dot stays at mid-height as longer text makes
            // the card taller.
            AddInternal(Separator = new CircularContainer
            {
                Masking = true,
                Size = new Vector2(10),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 10,
                Depth = 0,
                Children = new Drawable[]
                {
                    new Box
                    {
                        Colour = OriginColour,
                        RelativeSizeAxes = Axes.Both
                    }
                }
            });
        }
    }
}
