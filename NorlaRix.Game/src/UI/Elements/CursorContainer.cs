/*
 * Draws a cursor sprite at this container's externally set position, animates it on mouse presses,
 * fades it out when idle, and shows a tooltip for the first hovered drawable that has tooltip
 * content. Update drives it all each frame: it records when the position last changed, eases any
 * open tooltip toward a corner beside the cursor, turns button-state changes into OnActive or
 * OnRelease calls, and swaps tooltips through ClearTooltip then ShowTooltip. The input manager is
 * only fetched in a scheduled call after load, so Update skips its input work until then.
 * HandleTab needs that manager to walk focus along NextTab links.
 */
using System;
using System.Linq;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Utils;
using osuTK;
using osuTK.Input;
using Sprite = osu.Framework.Graphics.Sprites.Sprite;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Elements.Overlays;
using osu.Framework.Bindables;

namespace NorlaRix.Game.UI.Elements
{
    public partial class CursorContainer : Container
    {
        public Sprite Cursor { get; set; }
        protected IHasTooltip ShownTooltip { get; set; }
        protected Container TooltipContainer { get; set; }
        public ITabbableDrawable CurrentTab { get; set; }
        /// <summary>
        /// Offset the tooltip container eases toward; it is recomputed every frame from the cursor
        /// and tooltip sizes.
        /// </summary>
        private Vector2 TooltipTargetPosition { get; set; }

        private InputManager _inputManager;
        /// <summary>
        /// GameBase.UtcTime when Position last changed; Update compares it with 6000 to decide
        /// fading.
        /// </summary>
        private long _lastMoved;
        /// <summary>
        /// Whether the left or right button was down on the previous frame, so OnActive and
        /// OnRelease fire only on a change.
        /// </summary>
        private bool _pressed;

        private Vector2 _lastPos = new Vector2(0f);

        public CursorContainer()
        {
            Anchor = Origin = Anchor.TopLeft;
            AlwaysPresent = true;
        }

        [BackgroundDependencyLoader]
        private void Load(TextureStore textures)
        {
            Cursor = new Sprite
            {
                Size = new Vector2(40),
                Texture = textures.Get("cursor.png"),
            };

            AddInternal(Cursor);
            
            // Deferred because the containing input manager is looked up from the hierarchy this
            // drawable has joined; until it runs, _inputManager stays null.
            Schedule(() =>
            {
                _inputManager = GetContainingInputManager();
            });
        }

        /// <summary>
        /// Returns false when there is nothing to tab to. If no tab is tracked, the focused
        /// drawable is adopted when it is an ITabbableDrawable. With A focused and A.NextTab = B, B
        /// gets focus, the mouse jumps to B's centre and CurrentTab becomes B.
        /// </summary>
        public bool HandleTab()
        {
            if (CurrentTab == null)
            {
                if (_inputManager.FocusedDrawable is ITabbableDrawable tab)
                    CurrentTab = tab;
                else
                    return false;
            }

            var nextTab = CurrentTab.NextTab;

            if (nextTab == null)
                return false;

            // If focus can't move to the next tab, focus is cleared rather than left on the old
            // tab.
            if (!_inputManager.ChangeFocus(nextTab as Drawable))
                _inputManager.ChangeFocus(null);
            // Moving the mouse to the tab's screen-space centre makes hover, and so tooltips,
            // follow keyboard tabbing.
            _inputManager.CurrentState.Mouse.Position = nextTab.ScreenSpaceDrawQuad.Centre;
            CurrentTab = nextTab;
            return true;
        }

        protected override void Update()
        {
            if (_inputManager != null)
            {
                // Taken before _lastPos is updated, so it holds this frame's movement.
                var movedDelta = Position - _lastPos;

                if (Position != _lastPos)
                {
                    _lastMoved = GameBase.UtcTime;
                    _lastPos = Position;
                }

                if (TooltipContainer != null)
                {
                    // The tooltip is a child of this container and would move with it; subtracting
                    // the movement holds it in place for the frame, and the lerp below lets it
                    // trail behind.
                    TooltipContainer.Position -= movedDelta;

                    int targetDuration = 100;

                    // Share of the remaining distance covered this frame: ElapsedFrameTime / 100,
                    // clamped to 0..1. At about 16.7 ms per frame that is about 0.17.
                    float tooltipXAmount = (float)Math.Clamp(this.Clock.ElapsedFrameTime / targetDuration, 0.0f, 1.0f);

                    // Bounds are fixed at 1920 by 1080 with a 20 margin. At X 1700 with a 250-wide
                    // tooltip, 1700 + 20 + 250 = 1970 exceeds 1920, so the tooltip goes to the
                    // left.
                    bool isShownAtTop = true, isShownAtRight = Position.X + 20 + TooltipContainer.DrawWidth <= 1920;


                    // When true, the offset has positive Y. It is flipped when the tooltip would
                    // pass 1080.
                    if (Position.Y + 20 + TooltipContainer.DrawHeight > 1080)
                        isShownAtTop = false;

                    Vector2 newPos = Vector2.Zero;

                    // Offsets are centre to centre, matching the Centre anchor set after the
                    // tooltip loads. With DrawSize 40x40 and a 200x60 tooltip, the below-right
                    // case gives (20+20+100, 20+20+30) = (140, 70).
                    Vector2 halfCursor = DrawSize / 2 + new Vector2(20);
                    Vector2 halfTooltip = TooltipContainer.DrawSize / 2;

                    if (TooltipContainer != null)
                    {
                        if (isShownAtTop && isShownAtRight)
                        {
                            newPos = halfCursor + halfTooltip;
                        }
                        else if (!isShownAtTop && isShownAtRight)
                        {
                            newPos = new Vector2(halfCursor.X, -halfCursor.Y) + new Vector2(halfTooltip.X, -halfTooltip.Y);
                        }
                        else if (isShownAtTop && !isShownAtRight)
                        {
                            newPos = new Vector2(-halfCursor.X, halfCursor.Y) + new Vector2(-halfTooltip.X, halfTooltip.Y);
                        }
                        else if (!isShownAtTop && !isShownAtRight)
                        {
                            newPos = -(halfCursor + halfTooltip);
                        };
                    }

                    TooltipTargetPosition = newPos;

                    TooltipContainer.Position = Vector2.Lerp(TooltipContainer.Position, TooltipTargetPosition, tooltipXAmount);

                }

                // Either button counts as pressed; only the transition calls an animation.
                if (_inputManager.CurrentState.Mouse.IsPressed(MouseButton.Left) || _inputManager.CurrentState.Mouse.IsPressed(MouseButton.Right))
                {
                    if (!_pressed)
                        OnActive();

                    _pressed = true;
                }
                else
                {
                    if (_pressed)
                        OnRelease();

                    _pressed = false;
                }

                // Hovered drawables exposing tooltip data; the first one that IsCandidateValid
                // accepts is shown.
                var mouseHoveredDrawables = _inputManager.HoveredDrawables.Where(s => s is IHasTooltip)
                .Cast<IHasTooltip>();

                int index = 0;

                IHasTooltip tooltip = null;

                while (index < mouseHoveredDrawables.Count() && tooltip == null)
                {
                    if (IsCandidateValid(mouseHoveredDrawables.ElementAt(index)))
                    {
                        tooltip = mouseHoveredDrawables.ElementAt(index);
                    }

                    index += 1;
                }

                // Nothing valid is hovered, so any open tooltip is dismissed.
                if (tooltip == null && TooltipContainer != null)
                {
                    ClearTooltip();
                }

                // A tooltip that is already shown keeps its container; only a different one
                // replaces it.
                if (tooltip != null && tooltip != ShownTooltip)
                {
                    ClearTooltip();

                    ShowTooltip(tooltip);
                }
            }

            // Starts fading only while Alpha is exactly 1, so the fade isn't restarted every frame
            // once under way.
            if (GameBase.UtcTime - _lastMoved > 6000 && Alpha == 1.0f && ShownTooltip == null)
            {
                this.FadeOut(2000, Easing.Out);
            }

            // ClearTransforms cancels a running fade-out before fading back in.
            if (GameBase.UtcTime - _lastMoved < 6000)
            {
                if (Alpha < 1 || ShownTooltip != null)
                {
                    this.ClearTransforms();
                    this.FadeIn(300, Easing.Out);
                }

            }

            base.Update();
        }

        /// <summary>
        /// Shrinks and tints the cursor while a button is held; OnRelease undoes both.
        /// </summary>
        public void OnActive()
        {
            Cursor.ScaleTo(0.9f, 1000, Easing.OutElastic);
            Cursor.FadeColour(GameColors.Secondary, 1000, Easing.OutElastic);
        }

        public void OnRelease()
        {
            Cursor.ScaleTo(1, 1000, Easing.OutElastic);
            Cursor.FadeColour(Colour4.White, 1000, Easing.OutElastic);
        }

        /// <summary>
        /// References are dropped first, so Update and the tooltip's load callback stop touching
        /// the old container. It animates out for 200, then Clear(false) detaches children without
        /// disposing them, so a custom tooltip drawable can be added again later.
        /// </summary>
        public void ClearTooltip()
        {
            ShownTooltip = null;

            var cachedTooltipContainer = TooltipContainer;
            TooltipContainer = null;

            cachedTooltipContainer?.ScaleTo(0.7f, 200, Easing.Out);
            cachedTooltipContainer?.FadeOut(200, Easing.Out);

            Scheduler.AddDelayed(() =>
            {
                cachedTooltipContainer?.Clear(false);
                cachedTooltipContainer?.Expire();
            }, 200);

        }

        public void ShowTooltip(IHasTooltip hasTooltipDrawable)
        {
            // A custom tooltip that already has a parent is not added again; ShownTooltip is left
            // unset so Update retries it once the old container has released it.
            if (hasTooltipDrawable == null || hasTooltipDrawable.CustomTooltip?.Parent != null)
                return;

            // The container starts at 0.6 scale, invisible and offset by 40, then fades and scales
            // in below.
            ShownTooltip = hasTooltipDrawable;

            TooltipContainer = new Container()
            {
                AutoSizeAxes = Axes.Both,
                Masking = true,
                CornerRadius = 10,
                Position = new Vector2(40),
                EdgeEffect = new EdgeEffectParameters()
                {
                    Type = EdgeEffectType.Shadow,
                    Colour = Colour4.Black.Opacity(0.25f),
                    Radius = 10
                },
                Scale = new Vector2(0.6f),
                Alpha = 0f,
            };

            if (hasTooltipDrawable.CustomTooltip != null)
            {
                TooltipContainer.Add(hasTooltipDrawable.CustomTooltip);
            }
            else if (hasTooltipDrawable.TooltipText.HasValue)
            {
                TooltipContainer.Add(new BasicTooltip(hasTooltipDrawable.TooltipText.Value)
                {
                    Description = hasTooltipDrawable.TooltipDesc.GetValueOrDefault()
                });
            }

            // Anchor and Origin switch to Centre only after the content has loaded, so the
            // centre-based offsets from Update apply once its size is known.
            TooltipContainer.Child.OnLoadComplete += testOnLoad;

            AddInternal(TooltipContainer);

            // Custom tooltips scale in quickly over 100; text tooltips use a 500 elastic scale.
            Easing easing = ShownTooltip.CustomTooltip != null ? Easing.Out : Easing.OutElastic;
            int duration = ShownTooltip.CustomTooltip != null ? 100 : 500;

            TooltipContainer.FadeIn(500, Easing.Out);
            TooltipContainer.ScaleTo(1, duration, easing);


            void testOnLoad(Drawable drawable)
            {
                Schedule(() =>
                {
                    // The tooltip may have been cleared or replaced before this scheduled call
                    // runs.
                    if (TooltipContainer?.IsAlive != true)
                        return;

                    TooltipContainer.Anchor = TooltipContainer.Origin = Anchor.Centre;
                });
            }
            ;
        }

        /// <summary>
        /// A candidate needs text or a custom drawable, so ShowTooltip has content to add.
        /// </summary>
        public bool IsCandidateValid(IHasTooltip tooltip) => tooltip.TooltipText.HasValue || tooltip.CustomTooltip != null;
    }
}
