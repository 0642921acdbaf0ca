/*
 * A rounded notification card that shows its text in a wrapping flow beside a small coloured dot,
 * and raises OnClickEvent when clicked. Each constructor fixes the width at 500, lets the height
 * follow the text, and subscribes the supplied action to OnClickEvent. The chat constructor also
 * records the sending user and marks the source as Chat. Load builds the background, text and dot.
 * The hover handlers then animate the dot and background, stretching the dot and lightening the
 * background until the pointer leaves.
 */
using System;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK.Graphics;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using NorlaRix.Game.Constants;
using osu.Framework.Extensions.Color4Extensions;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models.Online;
using NorlaRix.Common.Server.Packets.Chat;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter
{
    public partial class InternalNotif : Container, ITimedDrawable
    {
        protected string InternalText { get; set; }
        protected Colour4 OriginColour { get; set; }
        /// <summary>
        /// Assigned in Load; the hover handlers dereference it with ! and rely on Load having run
        /// before any input arrives.
        /// </summary>
        private Box? _background;
        public NotificationSource Source { get; set; }
        // Used for the Chat messages etc
        public NorlaRix.Game.Models.Online.User? User { get; set; }
        public string? Channel { get; set; }
        /// <summary>
        /// The coloured dot on the card's left edge, kept here so hovering can resize it.
        /// </summary>
        public CircularContainer? Separator { get; private set; }

        public InternalNotif(LocalisableString text, Colour4 colour, NotificationSource source, Action action)
        {
            InternalText = text.ToString();
            OriginColour = colour;
            // The caller's action is subscribed first, so it runs before any handler added later,
            // such as the menu's removal handler.
            OnClickEvent += action;
            Masking = true;
            Source = source;
            CornerRadius = 10;
            Anchor = Anchor.TopCentre;
            Size = new(500, 70);
            Origin = Anchor.TopCentre;
            // Height is computed from the children, so the 70 given above gives way to the text
            // height plus its padding, while the width stays 500.
            AutoSizeAxes = Axes.Y;
        }
        public InternalNotif(NorlaRix.Game.Models.Online.User user, Message message, Colour4 colour, Action action)
        {
            InternalText = message.Content;
            OriginColour = colour;
            OnClickEvent += action;
            Masking = true;
            Source = NotificationSource.Chat;
            User = user;
            CornerRadius = 10;
            Anchor = Anchor.TopCentre;
            Size = new(500, 70);
            Origin = Anchor.TopCentre;
            AutoSizeAxes = Axes.Y;
        }
        public long CreationTime { get; set; }
        public event Action? OnClickEvent;
        [BackgroundDependencyLoader]
        private void Load()
        {
            // Depth 1 keeps the background behind the text and the dot, which both use depth 0.
            AddInternal(_background = new Box
            {
                Colour = GameColors.Foreground2,
                Depth = 1,
                RelativeSizeAxes = Axes.Both,
            });
            // The wrapping text fills the card width. Its left padding of 30 clears the dot, which
            // sits at X 10 and is 10 wide, and its top and bottom padding of 20 set the card's
            // minimum height.
            AddInternal(new TextFlowContainer((t =>
            {
                t.Font = new FontUsage("Varela", 25);
            }))
            {
                Text = InternalText,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                Padding = new()
                {
                    Top = 20,
                    Bottom = 20,
                    Left = 30,
                    Right = 10,
                },
                AutoSizeAxes = Axes.Y,
                RelativeSizeAxes = Axes.X,
                Depth = 0,
            });
            // The dot is centred vertically, so it stays centred as the card's height and its own
            // height change; its inner box takes the colour passed to the constructor.
            AddInternal(Separator = new CircularContainer
            {
                Masking = true,
                Size = new(10),
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = 10,
                Depth = 0,
                Children = new Drawable[]
                {
                    new Box()
                    {
                        Colour = OriginColour,
                        RelativeSizeAxes = Axes.Both,
                    },
                },
            });
        }
        protected override bool OnHover(HoverEvent e)
        {
            // Stretches the 10-unit dot to 30 tall over 100 ms, and returning true marks the hover
            // as handled.
            Separator!.ResizeHeightTo(30, 100, Easing.Out);
            _background!.FadeColour(GameColors.Foreground3, 100);
            return true;
        }
        protected override void OnHoverLost(HoverLostEvent e)
        {
            // Restores the 10-unit dot and the resting background colour with the same 100 ms
            // timing.
            Separator!.ResizeHeightTo(10, 100, Easing.Out);
            _background!.FadeColour(GameColors.Foreground2, 100);
        }
        protected override bool OnClick(ClickEvent e)
        {
            // Returning true consumes the click so it does not reach drawables beneath the card.
            OnClickEvent?.Invoke();
            return true;
        }
    }
}
