/*
 * Builds the on-screen row for one chat message: avatar, sender name, relative timestamp, a tinted
 * backing panel and a vertical stack of text, stickers and image previews. Load builds the avatar
 * and its profile tooltip, creates the stack and fills it through ParseNewText, then adds the
 * remaining pieces. ParseNewText adds new text to OriginalContent and rebuilds the whole stack
 * from that accumulated content on each call. Update refreshes the timestamp every frame and
 * resizes the panel to the stack. LoadAvatar fetches the avatar image separately, and it relies on
 * Avatar, which exists only once Load has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat
{
    /// <summary>
    /// The sprite used for a chat message.
    /// </summary>
    public partial class MessageSprite : Container
    {
        [Resolved]
        private UserManager UserManager { get; set; }

        [Resolved]
        private OnlineClient OnlineClient { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private TextureStore Textures { get; set; }

        [Resolved]
        private MessageIntegrationsEngine IntegrationsEngine { get; set; }

        public Message Message { get; set; }
        public SpriteText Username { get; set; }
        public SpriteText Time { get; set; }
        public CircularContainer UserLabel { get; private set; }
        public Sprite Avatar { get; private set; }
        public FillFlowContainer MessageHierarchy { get; private set; }

        [Resolved]
        private ModulesOverlay Modules { get; set; }

        public List<Message> MergedMessages { get; set; } = new List<Message>();
        public List<Container<Drawable>> Attachements { get; set; } = new List<Container<Drawable>>();

        public string OriginalContent { get; private set; } = "";

        public MessageSprite(Message message)
        {
            Message = message;

            Width = 1160;
            // A later message gets a larger depth, so the message's send time sets its ordering
            // among siblings.
            Depth = message.DateTime.ToUnixTimestamp();
            AutoSizeAxes = Axes.Y;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Only the panel tint depends on this: 0.05 white opacity for the local user's own
            // messages, 0.03 for everyone else's.
            bool self = Message.SenderID == OnlineClient.Self.ID;

            FlexContainer avatarCont = new FlexContainer
            {
                Size = new Vector2(60),
                Masking = true,
                CornerRadius = 10,
                X = 10,
                Children =
                [
                    Avatar = new Sprite()
                    {
                        Size = Vector2.One,
                        RelativeSizeAxes = Axes.Both,
                        FillMode = FillMode.Fill,
                        Depth = 0,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                    },
                    new Box()
                    {
                        Size = Vector2.One,
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground1,
                        Depth = 1,
                    },
                ],
            };

            // Right-clicking the avatar opens the sender's context menu at the current mouse
            // position on screen.
            avatarCont.OnRightClickEvent += (s) => { UserManager.ShowContextForUser(Message.SenderID, s.ScreenSpaceMousePosition); };
            avatarCont.OnHoverEvent += (_) =>
            {
                avatarCont.FadeTo(0.7f, 100);
            };

            // These locals are captured by the tooltip callback and persist between hovers: the
            // placeholder panel, the fetched user and the time of the last request.
            Container? cont = null;
            User? user = null;
            DateTime lastUpdated = DateTime.MinValue;

            // Within 3 seconds of the last request, the callback returns a new SmallProfile if the
            // user has arrived, or else the pending placeholder. Otherwise it builds a new
            // placeholder and starts a new request. For example, a request at t=0 that answers by
            // t=1 gives a profile at t=2, but at t=4 a fresh request is sent even though the user
            // is already known.
            avatarCont.GetTooltipTask = () =>
            {
                if (user != null && DateTime.UtcNow - lastUpdated < TimeSpan.FromSeconds(3))
                {
                    return new SmallProfile(user, true);
                }

                if (cont != null && DateTime.UtcNow - lastUpdated < TimeSpan.FromSeconds(3))
                {
                    return cont;
                }

                cont = new Container
                {
                    Height = 150,
                    Width = 400,
                    Masking = true,
                    CornerRadius = 20,
                    Child = new Box()
                    {
                        Colour = Colour4.Black,
                        Alpha = 0.5f,
                    }
                };

                // This requests the sender's user record. If the response status is not a success,
                // the callback returns early and the placeholder stays an empty translucent box.
                var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.User(Message.SenderID));

                request.PerformDelegate(async () =>
                {
                    if (!request.Response.IsSuccessStatusCode)
                    {
                        return;
                    }

                    // Storing the user here lets tooltip calls within the 3-second window return a
                    // profile directly instead of the placeholder.
                    user = await request.GetJson<User>();

                    // A depth of -1 places the profile in front of the placeholder's
                    // half-transparent black box.
                    var smallProfile = new SmallProfile(user, true)
                    {
                        Depth = -1,
                    };
                    
                    smallProfile.FadeInFromZero(100);

                    cont.Add(smallProfile);
                }, Scheduler);

                // The window is measured from when the request was sent, not from when its
                // response arrives.
                lastUpdated = DateTime.UtcNow;

                return cont;
            };

            avatarCont.OnHoverLostEvent += (_) => { avatarCont.FadeTo(1, 100); };

            // The stack sits to the right of the 60 px avatar and below the name row at Y 25. Its
            // 1080 width matches every text flow created in ParseNewText.
            MessageHierarchy = new FillFlowContainer()
            {
                Direction = FillDirection.Vertical,
                Width = 1080,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                X = 85,
                Y = 30,
                AutoSizeAxes = Axes.Y,
                Spacing = new Vector2(0, 10),
            };

            AddInternal(MessageHierarchy);

            // This must come after MessageHierarchy is created, because ParseNewText clears the
            // stack and fills it.
            ParseNewText(Message.Content);

            // The panel starts 10 px left of and 5 px above the stack (75 against 85, 25 against
            // 30). Update sets its height to the stack height plus 10, leaving 5 px of margin
            // above and below.
            _bg = new Container
            {
                Width = 1090,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                CornerRadius = 5,
                X = 75,
                Y = 25,
                Masking = true,
                Child = new Box()
                {
                    Colour = self ? Colour4.White.Opacity(0.05f) : Colour4.White.Opacity(0.03f),
                    RelativeSizeAxes = Axes.Both,
                }
            };

            // A top-right anchor with a bottom-right origin at Y 25 rests the time's bottom edge
            // on the panel's top edge, level with the username.
            AddInternal(Time = new SpriteText()
            {
                Text = Message.DateTime.ToUnixTimestamp().GetRelativeTimeStringFromUnix(),
                Font = new FontUsage("Varela", 20),
                Anchor = Anchor.TopRight,
                Origin = Anchor.BottomRight,
                X = 0,
                Y = 25,
                Colour = Color4.Gray
            });

            AddInternal(Username = new SpriteText()
            {
                Text = Message.SenderName,
                Font = new FontUsage("Mercy", 20),
                X = 75,
                Origin = Anchor.BottomLeft,
                Y = 25,
            });

            AddInternal(_bg);
            AddInternal(avatarCont);
        }

        private Container? _bg;

        /// <summary>
        /// LoadAsyncSprite falls back to the default avatar asset. The action it returns is run
        /// through Schedule so the sprite changes on the update thread.
        /// </summary>
        public async Task LoadAvatar()
        {
            var sched = await Avatar.LoadAsyncSprite(Textures, ApiUris.UserAvatar(Message.SenderID), AssetsConstants.DefaultAvatar, 100, default, 1000);
            Schedule(sched);
        }

        /// <summary>
        /// Parses text sent in this message and adds content based on it.
        /// </summary>
        /// <param name="text">Text to parse.</param>
        public void ParseNewText(string? text)
        {
            // Null or empty text leaves OriginalContent as it is, but the stack is still rebuilt.
            // Successive texts are joined with a newline, so "hi" then "there" becomes
            // "hi\nthere".
            if (!string.IsNullOrEmpty(text))
            {
                if (!string.IsNullOrEmpty(OriginalContent))
                {
                    OriginalContent += "\n";
                }

                OriginalContent += text;
            }

            // Old previews are dropped and the list emptied, so the duplicate check below only
            // sees attachments created by this parse.
            Attachements.ForEach(s => { s.Expire(); });
            Attachements.Clear();
            MessageHierarchy.Clear();

            TextFlowContainer flow = new TextFlowContainer(s =>
            {
                s.Font = new FontUsage("Varela", 20);
            })
            {
                Width = 1080,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                AutoSizeAxes = Axes.Y,
            };

            MessageHierarchy.Add(flow);

            // Each segment is a tuple of the display sprite, the link or emote code, and the
            // segment type.
            foreach (var seg in IntegrationsEngine.ParseText(OriginalContent))
            {
                SpriteText badge = seg.Item1;
                string link = seg.Item2;
                MessageSegmentType type = seg.Item3;


                if (type == MessageSegmentType.LineBreak)
                {
                    flow.AddText("\n");
                    continue;
                }

                // A sticker becomes its own entry in the stack. A new text flow then starts, so
                // any text after it renders below the sticker.
                if (type == MessageSegmentType.Sticker)
                {
                    var emote = IntegrationsEngine.ParseEmote(link);

                    var sticker = new StickerSprite(emote)
                    {
                        Texture = IntegrationsEngine.StickerSources[emote.Source].GetSpriteTexture(emote),
                    };

                    MessageHierarchy.Add(sticker);

                    flow = new TextFlowContainer(s =>
                    {
                        s.Font = new FontUsage("Varela", 20);
                    })
                    {
                        Width = 1080,
                        Anchor = Anchor.TopLeft,
                        Origin = Anchor.TopLeft,
                        AutoSizeAxes = Axes.Y,
                    };

                    MessageHierarchy.Add(flow);
                    continue;
                }

                // Every segment that is not a line break or a sticker is shown as its badge
                // followed by a space, whatever its type.
                flow.AddText(badge);
                flow.AddText(" ");

                string linkText = badge.Text.ToString();

                // An image preview is made only for URL segments whose text has not already
                // produced an attachment in this parse and that IsImageUrl confirms. Its Result is
                // awaited synchronously on this thread.
                if (type == MessageSegmentType.URL && Attachements.All(s => s.Name != linkText) && linkText.IsImageUrl().Result)
                {
                    Sprite img = new Sprite()
                    {
                        Size = Vector2.One,
                        RelativeSizeAxes = Axes.Both,
                        FillMode = FillMode.Fill,
                        Depth = -1,
                    };

                    // This is a 480 by 270 frame: a darkened box behind, and the image (depth -1)
                    // in front, filling the frame.
                    FlexContainer cont = new FlexContainer()
                    {
                        Width = 480,
                        Height = 270,
                        Masking = true,
                        CornerRadius = 10,
                        Children =
                        [
                            new Box()
                            {
                                Colour = GameColors.Background.Darken(0.1f),
                                RelativeSizeAxes = Axes.Both,
                                Depth = 1,
                            },
                            img,
                        ],
                        X = 85,
                        TooltipText = PelmerelNetworkStrings.ShowFullImage
                    };

                    cont.OnHoverEvent += (_) => { cont.FadeTo(0.7f, 100); };

                    cont.OnHoverLostEvent += (_) => { cont.FadeTo(1, 100); };
                    // The link text, stored as Name, is the key the duplicate check above compares
                    // against.
                    cont.Name = linkText;
                    Attachements.Add(cont);

                    // Off the update thread, the first http(s) URL matched in the link text is
                    // fetched through the media proxy as a texture. Assigning the texture is then
                    // scheduled back onto this drawable, and a failure there is logged.
                    TaskUtils.LongRun(() =>
                    {
                        string url = System.Text.RegularExpressions.Regex.Match(linkText, @"https?:\/\/(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&\/\/=]*)").Value;
                        var tex = Textures.Get($"https://external.mediaproxy.example/external?url={url}");

                        // The click handler that opens the full-image modal is attached only after
                        // the texture lookup returns, so earlier clicks do nothing.
                        cont.OnClickEvent += (_) => { Modules.PelmerelNetwork.ShowModal(tex, url); };

                        Schedule(() =>
                        {
                            try
                            {
                                img.Texture = tex;

                                img.FadeInFromZero(200);
                            }
                            catch
                            {
                                Logger.Log("Failed to fetch ressource : https://external.mediaproxy.example/external?url=" + linkText, LoggingTarget.Performance, LogLevel.Error);
                            }
                        });
                    });
                }
            }

            // Previews are added after all text and stickers, so images appear at the bottom of
            // the message, in the order their links first appear.
            Attachements.ForEach(s => { MessageHierarchy.Add(s); });
        }

        protected override void Update()
        {
            // Recomputing the time every frame keeps the relative text current as the message
            // ages.
            Time.Text = Message.DateTime.ToUnixTimestamp().GetRelativeTimeStringFromUnix();

            // _bg is null until Load runs. Its height tracks the stack so the panel grows when
            // ParseNewText adds content.
            if (_bg != null)
                _bg.Height = MessageHierarchy.Height + 10;

            base.Update();
        }
    }
}
