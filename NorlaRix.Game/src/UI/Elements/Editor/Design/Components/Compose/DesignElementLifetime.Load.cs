/*
 * Shows the selected design element's lifetime as a draggable range over the current audio track,
 * with a playhead line for the current playback time. Load builds a background line, a slider with
 * head and tail handles, and the playhead, then wires drag handlers. The handlers turn cursor X in
 * Content's space into track time, snap to the current audio time within 5 pixels, clamp, write
 * StartTime or EndTime, and raise OnChangeTrigger. Select sets or clears the element, and Update
 * re-derives the slider's position and width from the element's times every frame, so drags become
 * visible only through Update.
 */
#nullable enable

using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Containers.Markdown;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using System;
using System.Linq;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose
{
    public partial class DesignElementLifetime : Container
    {
        /// <summary>
        /// Raised after every drag step that writes StartTime or EndTime, so listeners see each
        /// intermediate value during a drag, not only the final one.
        /// </summary>
        public event Action? OnChangeTrigger = null;

        [Resolved]
        private AudioManager AudioManager { get; set; } = null!;

        /// <summary>
        /// Hover state from the previous frame; Update compares against it so the resize transforms
        /// start only when hover begins or ends, not on every frame.
        /// </summary>
        private bool _wasHovered = false;

        /// <summary>
        /// Null when nothing is selected or a scenery drawable was selected; the drag handlers
        /// dereference it with the null-forgiving operator.
        /// </summary>
        private DesignableElement? DesignableElement { get; set; }
        private FlexContainer Slider { get; set; } = null!;
        private CircularContainer TimeIndicator { get; set; } = null!;
        private FlexContainer SliderTail { get; set; } = null!;
        private FlexContainer SliderHead { get; set; } = null!;
        private InputManager InputManager { get; set; } = null!;

        /// <summary>
        /// Because Content is overridden, every Add call in this class places children here. Update
        /// keeps it at DrawWidth - 20, and all drag maths uses its local space, so 0 to
        /// Content.DrawWidth pixels maps to 0 to the track length.
        /// </summary>
        protected override Container<Drawable> Content { get; } = new Container()
        {
            RelativeSizeAxes = Axes.Y,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        };

        [BackgroundDependencyLoader]
        private void Load()
        {
            RelativeSizeAxes = Axes.Both;
            Anchor = Origin = Anchor.Centre;
            Height = 0.9f;

            // Content must be attached as an internal child explicitly, since Add itself routes
            // into Content.
            AddInternal(Content);

            // Thin full-width track line; Depth 1 draws it behind the slider and the playhead.
            Add(new CircularContainer()
            {
                RelativeSizeAxes = Axes.X,
                Height = 5,
                Origin = Anchor.Centre,
                Anchor = Anchor.Centre,
                Masking = true,
                Depth = 1,
                Child = new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                },

            });


            Box sliderBG;
            Container headWrapper;
            Container tailWrapper;
            SpriteIcon headIcon;
            SpriteIcon tailIcon;
            // Relative X position and relative size make Slider.X and Slider.Width fractions of
            // the track: start 30000, end 45000 and length 120000 give X 0.25 and Width 0.125. It
            // starts hidden until Select finds an element.
            Add(Slider = new FlexContainer()
            {
                RelativeSizeAxes = Axes.Both,
                Alpha = 0,
                RelativePositionAxes = Axes.X,
                Children = [
                    sliderBG = new Box()
                    {
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Secondary,
                        Alpha = 0.3f,
                    },
                    headWrapper = new Container()
                    {
                        RelativeSizeAxes = Axes.Y,
                        X = 5,
                        Origin = Anchor.TopRight,
                        Masking = true,
                        CornerRadius = 5,
                        Child = SliderHead = new FlexContainer()
                        {
                            RelativeSizeAxes = Axes.Y,
                            Width = 10,
                            Colour = GameColors.Secondary,
                            Children = [
                                new Box()
                                {
                                    RelativeSizeAxes = Axes.Both,
                                },
                                headIcon = new SpriteIcon
                                {
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                    Icon = FontAwesome.Solid.ChevronRight,
                                    Size = new Vector2(5),
                                    Colour = Colour4.Black,
                                }
                            ]
                        },
                    },
                    tailWrapper = new Container()
                    {
                        RelativeSizeAxes = Axes.Y,
                        Anchor = Anchor.TopRight,
                        Origin = Anchor.TopLeft,
                        X = -5,
                        Masking = true,
                        CornerRadius = 5,
                        Child = SliderTail = new FlexContainer()
                        {
                            RelativeSizeAxes = Axes.Y,
                            Anchor = Anchor.TopRight,
                            Origin = Anchor.TopRight,
                            Width = 10,
                            Colour = GameColors.Secondary,
                            Children = [
                                new Box()
                                {
                                    RelativeSizeAxes = Axes.Both,
                                },
                                tailIcon = new SpriteIcon
                                {
                                    Anchor = Anchor.Centre,
                                    Origin = Anchor.Centre,
                                    Icon = FontAwesome.Solid.ChevronLeft,
                                    Size = new Vector2(5),
                                    Colour = Colour4.Black,
                                }
                            ]
                        },
                    },
                ]
            });

            // Handles flash white on hover and fade back more slowly when the cursor leaves.
            SliderHead.OnHoverEvent += _ => SliderHead.FadeColour(Colour4.White, 100, Easing.Out);
            SliderHead.OnHoverLostEvent += _ => SliderHead.FadeColour(GameColors.Secondary, 300, Easing.InOutCubic);
            SliderTail.OnHoverEvent += _ => SliderTail.FadeColour(Colour4.White, 100, Easing.Out);
            SliderTail.OnHoverLostEvent += _ => SliderTail.FadeColour(GameColors.Secondary, 300, Easing.InOutCubic);

            Slider.OnHoverEvent += _ => sliderBG.FadeTo(0.6f, 100, Easing.Out);
            Slider.OnHoverLostEvent += _ => sliderBG.FadeTo(0.2f, 300, Easing.InOutCubic);

            SliderHead.OnDragStartEvent += (_) => { };
            SliderTail.OnDragStartEvent += (_) => { };

            SliderHead.OnDragEvent += (e) =>
            {
                // Cursor pixel to track time: with Content 800 px wide and a 120000 ms track, a
                // cursor at x = 200 gives 200 / 800 * 120000 = 30000. The 5 px snap distance is 5
                // / 800 * 120000 = 750 ms, so the start jumps to the current audio time when it is
                // within 750 ms.
                double posX = Content.ToLocalSpace(e.ScreenSpaceMousePosition).X / Content.DrawWidth * AudioManager.CurrentTrack.Length;
                double snapDistance = 5 / Content.DrawWidth * AudioManager.CurrentTrack.Length;
                if (Math.Abs(AudioManager.AudioTime - posX) < snapDistance)
                {
                    posX = AudioManager.AudioTime;
                }

                // The upper bound of min(track length, EndTime) keeps the head from being dragged
                // past the tail.
                posX = Math.Clamp(posX, 0, Math.Min(AudioManager.CurrentTrack.Length, DesignableElement!.EndTime));
                DesignableElement.StartTime = posX;
                OnChangeTrigger?.Invoke();

            };

            SliderTail.OnDragEvent += (e) =>
            {
                double posX = Content.ToLocalSpace(e.ScreenSpaceMousePosition).X / Content.DrawWidth * AudioManager.CurrentTrack.Length;
                double snapDistance = 5 / Content.DrawWidth * AudioManager.CurrentTrack.Length;
                if (Math.Abs(AudioManager.AudioTime - posX) < snapDistance)
                {
                    posX = AudioManager.AudioTime;
                }

                // The lower bound of max(StartTime, 0) keeps the tail from being dragged before
                // the head.
                posX = Math.Clamp(posX, Math.Max(DesignableElement!.StartTime, 0), AudioManager.CurrentTrack.Length);
                DesignableElement.EndTime = posX;
                OnChangeTrigger?.Invoke();
            };

            // Captured locals shared between the slider's drag-start and drag handlers. They store
            // the grab point, so the range moves by the cursor's offset instead of jumping its
            // start to the cursor.
            float startXCursor = default;
            float startXSlider = default;
            Slider.OnDragStartEvent += (e) =>
            {
                startXCursor = Content.ToLocalSpace(e.ScreenSpaceMousePosition).X;
                // DrawPosition is in pixels within Content, matching the cursor's local X, so the
                // later delta and sum stay in one unit.
                startXSlider = Slider.DrawPosition.X;
            };
            Slider.OnDragEvent += (e) =>
            {
                float deltaX = Content.ToLocalSpace(e.ScreenSpaceMousePosition).X - startXCursor;
                float finalX = startXSlider + deltaX;
                // The duration is kept fixed, so a body drag moves both ends together without
                // resizing the range.
                double duration = DesignableElement!.EndTime - DesignableElement.StartTime;

                double posX = finalX / Content.DrawWidth * AudioManager.CurrentTrack.Length;
                double posXEnd = posX + duration;

                double snapDistance = 5 / Content.DrawWidth * AudioManager.CurrentTrack.Length;

                // Only one adjustment applies, in this order: snap the start, snap the end, clamp
                // at zero, clamp at track end. Example: with duration 10000, posX = -500 and no
                // snap becomes start 0 and end 10000. A snap takes precedence over the bound
                // clamps.
                if (Math.Abs(AudioManager.AudioTime - posX) < snapDistance)
                {
                    posX = AudioManager.AudioTime;
                    posXEnd = posX + duration;
                }
                else if (Math.Abs(AudioManager.AudioTime - posXEnd) < snapDistance)
                {
                    posXEnd = AudioManager.AudioTime;
                    posX = posXEnd - duration;
                }
                else if (posX < 0)
                {
                    posX = 0;
                    posXEnd = duration;
                }
                else if (posXEnd > AudioManager.CurrentTrack.Length)
                {
                    posXEnd = AudioManager.CurrentTrack.Length;
                    posX = posXEnd - duration;
                }

                DesignableElement.StartTime = posX;
                DesignableElement.EndTime = posXEnd;

                OnChangeTrigger?.Invoke();
            };

            // The handle width is animated by Update's ResizeWidthTo between 10 and 20. The masked
            // wrapper follows it plus 5 px, and the icon is resized to match each frame.
            SliderHead.OnUpdate += _ =>
            {
                headWrapper.Width = SliderHead.Width + 5;
                headIcon.Size = new Vector2(headWrapper.Width - 5);
            };

            SliderTail.OnUpdate += _ =>
            {
                tailWrapper.Width = SliderTail.Width + 5;
                tailIcon.Size = new Vector2(headWrapper.Width - 5);
            };

            // Playhead line; relative X positioning lets Update set its X directly as a fraction
            // of the track. Being added through Add, it lives in Content and shares the slider's
            // coordinate range.
            this.TimeIndicator = new CircularContainer
            {
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both
                },
                RelativeSizeAxes = Axes.Y,
                RelativePositionAxes = Axes.X,
                Origin = Anchor.TopCentre,
                Width = 2,
                Masking = true
            };
            Add(this.TimeIndicator);

            this.OnLoadComplete += _ =>
            {
                // The input manager is only available once loaded. Update skips all slider work
                // until it is set.
                InputManager = GetContainingInputManager();
            };
        }

        /// <summary>
        /// Shows the lifetime range of the given drawable's element, or hides the slider when there
        /// is none.
        /// </summary>
        public void Select(DesignableDrawable? drawable)
        {
            if (drawable is SceneryDrawable)
            {
                // Scenery drawables are treated exactly like no selection, which hides the slider.
                drawable = null;
            }

            DesignableElement = drawable?.Element;

            if (DesignableElement == null)
            {
                Slider.Alpha = 0;
                return;
            }

            Slider.Alpha = 1;
            // Same time-to-fraction mapping as Update, applied immediately so the first frame
            // after selection already shows the correct range.
            Slider.X = (float)(DesignableElement.StartTime / AudioManager.CurrentTrack.Length);
            Slider.Width = (float)((DesignableElement.EndTime - DesignableElement.StartTime) / AudioManager.CurrentTrack.Length);
        }

        protected override void Update()
        {
            // TimeIndicator Position
            TimeIndicator.X = (float)(AudioManager.CurrentTrack.CurrentTime / AudioManager.CurrentTrack.Length);
            // Content is centred by its anchor and origin, so DrawWidth - 20 leaves 10 px on each
            // side, room for the handles at the track's ends.
            Content.X = 0;
            Content.Width = DrawWidth - 20;

            // Slider - Track
            if (DesignableElement != null && InputManager != null)
            {
                // Recomputed every frame from the element's times. This is how drag results, which
                // only change StartTime and EndTime, and any other change to those times reach the
                // screen.
                Slider.X = (float)(DesignableElement.StartTime / AudioManager.CurrentTrack.Length);
                Slider.Width = (float)((DesignableElement.EndTime - DesignableElement.StartTime) / AudioManager.CurrentTrack.Length);

                // Hover over the body or either handle counts as one hover, so moving between them
                // does not restart the resize transforms.
                var hasHover = Slider.IsHovered || SliderHead.IsHovered || SliderTail.IsHovered;
                if (!_wasHovered && hasHover)
                {
                    // Entering hover widens both handles from 10 to 20 px over 100 ms; leaving
                    // shrinks them back over 300 ms.
                    SliderHead.ResizeWidthTo(20, 100, Easing.Out);
                    SliderTail.ResizeWidthTo(20, 100, Easing.Out);
                }
                if (_wasHovered && !hasHover)
                {
                    SliderHead.ResizeWidthTo(10, 300, Easing.Out);
                    SliderTail.ResizeWidthTo(10, 300, Easing.Out);
                }
                _wasHovered = hasHover;
            }
        }
    }
}
