/*
 * Builds a 600 by 500 picker panel that lists emotes or stickers from the
 * MessageIntegrationsEngine and raises PickEvent with the chosen item's string form. The two
 * header tabs call SwitchView, which cancels any earlier load, clears both lists and starts
 * LoadView on a worker task. LoadView reads the current menu and builds, for each source, a titled
 * flow of tiles and a 40-pixel sidebar button that scrolls to that title. Every add to the visible
 * lists is scheduled back onto the update thread and skipped once that run's token is cancelled.
 * Sticker textures are fetched by deferred loaders after the loop, emotes get a right-click menu
 * of colour variants, and focus alone shows or hides the panel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using Strings = NorlaRix.Game.Localisation.Strings;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Pickers
{
    public partial class ManualSelection : Container
    {
        /// <summary>
        /// Starts as Emote so that the Sticker switch made on load complete gets past SwitchView's
        /// same-menu check and fills the lists; starting as Sticker would make that first call
        /// return early and leave both lists empty.
        /// </summary>
        private ManualSelectionMenu _manualSelectionMenu = ManualSelectionMenu.Emote;

        [Resolved]
        private MessageIntegrationsEngine? Engine { get; set; }
        
        [Resolved]
        private GameBase? GameBase { get; set; }
        
        private ScrollableSection? _packList;
        private ScrollableSection? _elementList;
        /// <summary>
        /// Replaced on each SwitchView; LoadView reads its token when it begins, so a run belongs
        /// to the switch that was current at that moment.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        
        public override bool AcceptsFocus => true;
        /// <summary>
        /// Stops mouse input to the whole subtree while the panel is faded out, because
        /// AlwaysPresent keeps it in the tree even at zero alpha.
        /// </summary>
        public override bool PropagatePositionalInputSubTree => Alpha > 0 && base.PropagatePositionalInputSubTree;
        /// <summary>
        /// Raised with the picked emote or sticker's ToString() value, from a tile click or from a
        /// colour entry in the right-click menu.
        /// </summary>
        public event Action<string>? PickEvent;

        /// <summary>
        /// Losing focus fades the panel out and shrinks it to half size over 200 ms; OnFocus
        /// reverses both, so focus alone decides whether the picker is shown.
        /// </summary>
        protected override void OnFocusLost(FocusLostEvent e)
        {
            this.FadeOut(200, Easing.OutQuint);
            this.ScaleTo(0.5f, 200, Easing.OutQuint);
        }

        protected override void OnFocus(FocusEvent e)
        {
            this.FadeIn(200, Easing.OutQuint);
            this.ScaleTo(1f, 200, Easing.OutQuint);
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Set before anything below reads DrawWidth or DrawHeight, so with these values the
            // sidebar and element list get 450 pixels of height and the element list 550 of width.
            Width = 600;
            Height = 500;

            // Keeps the panel present while it is faded to zero alpha, so it stays in layout
            // between shows.
            AlwaysPresent = true;
            Masking = true;
            CornerRadius = 10f;
            EdgeEffect = new EdgeEffectParameters
            {
                Type = EdgeEffectType.Shadow,
                Radius = 5f,
                Colour = Colour4.Black.Opacity(0.5f)
            };
            
            AddInternal(new BlockingBox
            {
                RelativeSizeAxes=Axes.Both,
                Colour = GameColors.Background,
                Depth=1f
            });
            
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 50,
                Colour = GameColors.Foreground4,
            });

            // Left strip, 50 wide, below the header and holding the pack icons; with 5 of padding
            // on each side its content is 40 wide, which matches the 40 by 40 pack buttons made in
            // LoadView.
            AddInternal(new Container
            {
                Height = DrawHeight - 50,
                Width = 50,
                Y = 50,
                Children = new Drawable[]
                {
                    new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Foreground2,
                        Depth = 1f,
                    },
                    _packList = new ScrollableSection(Direction.Vertical)
                    {
                        RelativeSizeAxes=Axes.Both,
                        Padding = new MarginPadding(5),
                        ScrollbarVisible = false
                    }
                }
            });
            
            // Tab highlight for stickers. Hover raises it to 0.2; leaving drops it to 0.05 when
            // Sticker is the current menu, or to 0 otherwise, so the active tab keeps a faint
            // tint.
            var stickerbuttonBox = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 1f,
                Alpha = 0f,
            };
            
            var stickerButton = new FlexContainer
            {
                AutoSizeAxes = Axes.Both,
                Masking = true,
                CornerRadius = 5f,
                Children = new Drawable[]
                {
                    stickerbuttonBox,
                    new SpriteText
                    {
                        Text = Strings.Modules.PelmerelNetworkStrings.Stickers,
                        Margin = new MarginPadding{Horizontal = 10, Vertical = 5},
                        Font = new FontUsage("Varela", 25f),
                    }
                }
            };
            
            stickerButton.OnHoverEvent += _ => stickerbuttonBox.FadeTo(0.2f, 100);
            stickerButton.OnHoverLostEvent += _ => stickerbuttonBox.FadeTo(_manualSelectionMenu == ManualSelectionMenu.Sticker ? 0.05f : 0f, 100);

            var emotebuttonBox = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Depth = 1f,
                Alpha = 0f,
            };
            
            var emoteButton = new FlexContainer
            {
                AutoSizeAxes = Axes.Both,
                Masking = true,
                CornerRadius = 5f,
                Children = new Drawable[]
                {
                    emotebuttonBox,
                    new SpriteText
                    {
                        Text = Strings.Modules.PelmerelNetworkStrings.Emotes,
                        Margin = new MarginPadding{Horizontal = 10, Vertical = 5},
                        Font = new FontUsage("Varela", 25f),
                    }
                }
            };
            
            emoteButton.OnHoverEvent += _ => emotebuttonBox.FadeTo(0.2f, 100);
            emoteButton.OnHoverLostEvent += _ => emotebuttonBox.FadeTo(_manualSelectionMenu == ManualSelectionMenu.Emote ? 0.05f : 0f, 100);
            
            // Each click fades the other tab's box, so only the selected tab keeps its tint;
            // SwitchView ignores clicks on the tab already shown.
            emoteButton.OnClickEvent += _ =>
            {
                SwitchView(ManualSelectionMenu.Emote);
                stickerbuttonBox.FadeOut(100);
            };
            
            stickerButton.OnClickEvent += _ =>
            {
                SwitchView(ManualSelectionMenu.Sticker);
                emotebuttonBox.FadeOut(100);
            };
            
            AddInternal(new FillFlowContainer
            {
                Direction = FillDirection.Horizontal,
                Height = 50,
                Width = DrawWidth,
                Padding = new MarginPadding(7.5f),
                Spacing = new Vector2(7.5f, 0),

                Children = new Drawable[]
                {
                    emoteButton,
                    stickerButton,
                }
            });
            
            // Right-hand scroll area, offset by 50 past the sidebar and the header; each LoadView
            // run adds a single container here.
            AddInternal(_elementList = new ScrollableSection(Direction.Vertical)
            {
                X = 50,
                Y = 50,
                Width = DrawWidth - 50,
                Height = DrawHeight - 50,
                Padding = new MarginPadding(5),
            });
            
            // Runs the first fill only after loading completes, so the initial view is stickers.
            OnLoadComplete+= _ =>
            {
                SwitchView(ManualSelectionMenu.Sticker);
            };
        }

        /// <summary>
        /// Returns at once when the requested menu is already current, so repeated clicks on one
        /// tab don't reload it.
        /// </summary>
        private void SwitchView(ManualSelectionMenu manualSelectionMenu)
        {
            if (manualSelectionMenu == _manualSelectionMenu)
                return;
            
            _manualSelectionMenu = manualSelectionMenu;
            
            // Cancelling the previous source stops a LoadView that has not started yet and keeps a
            // running one from adding its content. A fresh source is created for each switch.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            
            // The element list is cleared with disposal of its children and the pack list without
            // it. Both are cleared before the new load starts, so that load begins from empty
            // lists.
            _elementList!.Clear(true);
            _packList!.Clear(false);
            
            // LoadView runs on a thread-pool thread and reads _manualSelectionMenu and the current
            // token itself, rather than taking them as arguments.
            Task.Run(LoadView, _cancellationTokenSource.Token);
        }
        
        private void LoadView()
        {
            // Running top offset for the pack buttons, advanced by 40 per source: the third
            // source's button sits at y = 80.
            var y = 0f;
            // Captured once, so every scheduled add below checks the token of the switch that
            // started this run, even after a later switch replaces the source.
            var token = _cancellationTokenSource!.Token;
            
            var emotesContainer = new FillFlowContainer
            {
                Direction = FillDirection.Vertical,
                AutoSizeAxes = Axes.Y,
                Width = DrawHeight - 60,
                Spacing = new Vector2(0, 10),
            };
            
            // Values outside the two menus throw; the matching switch below casts each source to
            // the interface that fits the menu.
            IEnumerable<IEmotableSource> sources = _manualSelectionMenu switch
            {
                ManualSelectionMenu.Sticker => Engine!.StickerSources.Values,
                ManualSelectionMenu.Emote => Engine!.EmoteSources.Values,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // Collects the sticker texture loaders; emote runs leave it empty.
            var tasks = new List<Func<Task>>();

            foreach (var source in sources)
            {
                // Section heading: the display name, the localised "by" string, and the artist as
                // clickable text that opens ArtistURL through GameBase, with the URL in its
                // tooltip.
                var title = new TextFlowContainer(s =>
                {
                    s.Font = new FontUsage("Varela", 30f);
                })
                {
                    X = 55,
                    Y = 55 + 0,
                    AutoSizeAxes=Axes.Y,
                    Width=DrawWidth - 60
                };
                
                title.AddText(new SpriteText() { Text = source.DisplayName, Colour = GameColors.Secondary });
                title.AddText(" ");
                title.AddText(new SpriteText() { Text = Strings.System.GlobalStrings.By });
                title.AddText(" ");
                title.AddText(new ClickableText
                {
                    Text = source.Artist,
                    OriginColour = GameColors.Tertiary,
                    HoverColour = GameColors.TertiaryIntense,
                    OnClickEvents = () => GameBase!.Open(source.ArtistURL),
                    TooltipText = Strings.Modules.PelmerelNetworkStrings.OpenInBrowser,
                    TooltipDesc = source.ArtistURL
                });

                emotesContainer.Add(title);

                // Emote sources yield 40-pixel tiles whose sprites are made at once; sticker
                // sources yield 100-pixel tiles whose textures are filled in later through tasks.
                FillFlowContainer emotesFlow = _manualSelectionMenu switch
                {
                    ManualSelectionMenu.Emote => LoadEmotes((source as IEmoteSource)!),
                    ManualSelectionMenu.Sticker => LoadStickers((source as IStickerSource)!, ref tasks),
                    _ => throw new ArgumentOutOfRangeException()
                };
                
                emotesContainer.Add(emotesFlow);
                
                var icon = source.Icon;
                
                var bg = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Alpha = 0f,
                    Depth = 1f
                };

                // Sidebar button for this source: its Icon, centred and sized to 30, under a hover
                // box, with the display name and artist as tooltip.
                var button = new FlexContainer
                {
                    Width=40,
                    Height=40,

                    Children = new Drawable[]
                    {
                        icon,
                        bg,
                    },
                    
                    Masking = true,
                    CornerRadius = 5f,
                };
                
                button.OnHoverEvent += _ => bg.FadeTo(0.3f, 100);
                button.OnHoverLostEvent += _ => bg.FadeTo(0f, 100);
                
                button.TooltipDesc = source.Artist;
                button.TooltipText = source.DisplayName;

                // A click scrolls the element list until this source's heading is in view.
                button.OnClickEvent += _ =>
                {
                    _elementList!.ScrollTo(title, true);
                };
                
                button.Y = y;
                icon.Anchor = Anchor.Centre;
                icon.Origin = Anchor.Centre;
                icon.Size=new Vector2(30);

                y+=40;

                // The button is built on the worker thread but added only on the update thread
                // through Schedule, and it is skipped once this run's token is cancelled.
                Schedule(() =>
                {
                    if (!token.IsCancellationRequested)
                        _packList!.Add(button);
                });
            }
            
            // Started after every source is built, with 5 passed alongside the loader list; its
            // result is not awaited, so the element list can appear before the textures, which
            // fade in as each loader finishes.
            TaskUtils.RunTasksConcurrently(tasks, 5);
            
            // The whole element container is added in one scheduled step at the end, so a
            // cancelled run adds nothing to the element list.
            Schedule(() =>
            {
                if (!token.IsCancellationRequested)
                    _elementList!.Add(emotesContainer);
            });
        }
        
        /// <summary>
        /// Builds one 100-pixel tile per sticker name, each holding a hidden 90-pixel sprite; no
        /// texture is requested here, and only a loader is appended to textures.
        /// </summary>
        private FillFlowContainer LoadStickers(IStickerSource source, ref List<Func<Task>> textures)
        {
            FillFlowContainer? stickersFlow = new FillFlowContainer
            {
                Direction = FillDirection.Full,
                AutoSizeAxes = Axes.Y,
                Width = DrawWidth - 60,
                Spacing = new Vector2(5),
            };
            
            foreach (var stickerName in source.StickerNames)
            {
                var sticker = new Emote
                {
                    Colour = Colour4.White,
                    Source = source.Source,
                    IsSticker = true,
                    Name = stickerName,
                };

                var sprite = new Sprite
                {
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Alpha=0f,
                    Size = new Vector2(90),
                };
                
                // When run, the loader calls GetSpriteTexture synchronously. It then schedules the
                // texture assignment and a 100 ms fade-in on the update thread.
                textures.Add(async () =>
                {
                    Texture texture = await Task.FromResult(source.GetSpriteTexture(sticker));

                    Schedule(() =>
                    {
                        sprite.Texture = texture;
                        sprite.FadeIn(100);
                    });
                });
                
                var bg = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1f,
                    Alpha = 0f,
                };

                var button = new FlexContainer
                {
                    Size = new Vector2(100),
                    
                    Children = new Drawable[]
                    {
                        bg,
                        sprite,
                    },
                    
                    Masking = true,
                    CornerRadius = 5f,
                };
                
                button.OnHoverEvent += _ => bg.FadeTo(0.3f, 100);
                button.OnHoverLostEvent += _ => bg.FadeOut(100);
                
                // A click passes the sticker's string form, which is the same text shown as the
                // tooltip description.
                button.OnClickEvent += _ =>
                {
                    PickEvent?.Invoke(sticker.ToString());
                };

                // The tooltip title comes from the sticker name: it is converted from kebab case
                // to Pascal case, and then the camel-case words are split apart.
                button.TooltipText = StringUtils.SplitCamelCase(sticker.Name.KebabToPascalCase());
                button.TooltipDesc = sticker.ToString();
                
                stickersFlow.Add(button);
            }

            return stickersFlow;
        }

        /// <summary>
        /// Builds 40-pixel emote tiles directly from the source's sprites, with no deferred
        /// loading; every tile uses white, and right-click offers coloured variants.
        /// </summary>
        private FillFlowContainer LoadEmotes(IEmoteSource source)
        {
            FillFlowContainer? emotesFlow = new FillFlowContainer
            {
                Direction = FillDirection.Full,
                AutoSizeAxes = Axes.Y,
                Width = DrawWidth - 60,
                Spacing = new Vector2(5),
            };

            foreach (var emoteName in source.EmoteNames)
            {
                var emote = new Emote
                {
                    Colour = Colour4.White,
                    Source = source.Source,
                    IsSticker = false,
                    Name = emoteName,
                };

                var emoteSprite = source.GetEmoteSprite(emote);
                emoteSprite.Anchor = Anchor.Centre;
                emoteSprite.Origin = Anchor.Centre;

                // Only EmoteSprite instances have HandleHover turned off; other drawables returned
                // by GetEmoteSprite keep their own setting.
                if (emoteSprite is EmoteSprite sprite)
                {
                    sprite.HandleHover = false;
                }
                
                var bg = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1f,
                    Alpha = 0f,
                };

                var button = new FlexContainer
                {
                    Size = new Vector2(40),
                    
                    Children = new Drawable[]
                    {
                        bg,
                        emoteSprite,
                    },
                    
                    Masking = true,
                    CornerRadius = 5f,
                };
                
                button.OnHoverEvent += _ => bg.FadeTo(0.3f, 100);
                button.OnHoverLostEvent += _ => bg.FadeOut(100);
                
                button.OnClickEvent += _ =>
                {
                    PickEvent?.Invoke(emote.ToString());
                };

                button.TooltipText = StringUtils.SplitCamelCase(emote.Name.KebabToPascalCase());
                button.TooltipDesc = LocalisableString.Interpolate($"{emote}\n{Strings.Modules.PelmerelNetworkStrings.RightClickToPickColor}");

                // Right-click opens a colour menu for this emote rather than picking it.
                button.OnRightClickEvent += @event =>
                {
                    GenerateContextMenuForEmote(@event, emote, source);
                };

                emotesFlow.Add(button);
            }

            return emotesFlow;
        }

        /// <summary>
        /// Shows a context menu with a title and 11 colour entries for the emote. Each entry
        /// previews the glyph text and font of a sprite made in that colour and, when chosen,
        /// raises PickEvent with the recoloured emote.
        /// </summary>
        private void GenerateContextMenuForEmote(MouseDownEvent mouseDownEvent, Emote emote, IEmoteSource source)
        {
            List<IContextableItem> buttons = new()
            {
                new ContextableTitle(Strings.Modules.PelmerelNetworkStrings.RightClickToPickColor)
            };
            
            foreach (var color in new List<Colour4>
            {
                Colour4.White,
                Colour4.Black,
                Colour4.Red,
                Colour4.Green,
                Colour4.Blue,
                Colour4.Yellow,
                Colour4.Orange,
                Colour4.Purple,
                GameColors.Primary,
                GameColors.Secondary,
                GameColors.Tertiary
            })
            {
                // A new Emote for each colour keeps the name and source but sets IsSticker to
                // false; each button lambda captures its own resultEmote because it is declared
                // inside the loop.
                var resultEmote = new Emote
                {
                    Colour = color,
                    Name = emote.Name,
                    IsSticker = false,
                    Source = emote.Source
                };

                var emoteSprite = source.GetEmoteSprite(resultEmote);

                var button = new ContextableButton(emoteSprite.Text, () => PickEvent?.Invoke(resultEmote.ToString()))
                {
                    Font = emoteSprite.Font.FontName,
                    Colour = color,
                };
                
                buttons.Add(button);
            }
            
            // The menu opens at the screen position of the right-click that triggered it.
            GameBase!.ShowContextMenu(buttons, mouseDownEvent.ScreenSpaceMousePosition);
        }
    }
}
