// A stand-in for osu!framework: a masked view that scrolls its content along one direction (wheel, drag, scrollbar, from code).
using System;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Graphics.Containers
{
    public abstract partial class ScrollContainer<T> : Container<T>
        where T : Drawable
    {
        /// <summary>How far one notch of the mouse wheel scrolls.</summary>
        private const float scroll_distance = 80;

        /// <summary>How quickly an animated scroll closes the gap to its target (per millisecond).</summary>
        private const double default_distance_decay = 0.011;

        public Direction ScrollDirection { get; }

        /// <summary>The container the children live in; it moves as the view scrolls.</summary>
        public Container<T> ScrollContent { get; }

        protected override Container<T> Content => ScrollContent;

        protected ScrollbarContainer Scrollbar { get; }

        /// <summary>How far past either end the content can be dragged (it springs back on release).</summary>
        public float ClampExtension { get; set; } = 500;

        /// <summary>Whether the scrollbar shows while there is something to scroll.</summary>
        public bool ScrollbarVisible { get; set; } = true;

        /// <summary>The scroll position now (0 at the start).</summary>
        public double Current { get; private set; }

        /// <summary>The scroll position being moved to.</summary>
        public double Target { get; private set; }

        private double distanceDecay = default_distance_decay;
        private bool isDragging;

        private int axis => ScrollDirection == Direction.Vertical ? 1 : 0;

        /// <summary>The length of the view along the scroll direction.</summary>
        public float DisplayableContent => ChildSizeAxis(axis);

        /// <summary>The length of the content along the scroll direction.</summary>
        public float AvailableContent => axis == 0 ? ScrollContent.DrawWidth : ScrollContent.DrawHeight;

        /// <summary>How far the content can scroll: its length less the view's.</summary>
        public float ScrollableExtent => Math.Max(0, AvailableContent - DisplayableContent);

        protected ScrollContainer(Direction scrollDirection = Direction.Vertical)
        {
            ScrollDirection = scrollDirection;
            Masking = true;

            AddInternal(ScrollContent = new Container<T>
            {
                RelativeSizeAxes = scrollDirection == Direction.Vertical ? Axes.X : Axes.Y,
                AutoSizeAxes = scrollDirection == Direction.Vertical ? Axes.Y : Axes.X,
            });

            AddInternal(Scrollbar = CreateScrollbar(scrollDirection));
            Scrollbar.Anchor = Scrollbar.Origin = scrollDirection == Direction.Vertical ? Anchor.TopRight : Anchor.BottomLeft;
            Scrollbar.Alpha = 0;
        }

        protected abstract ScrollbarContainer CreateScrollbar(Direction direction);

        #region Scrolling from code

        /// <summary>Scrolls to the position (clamped to the content); at once when not animated.</summary>
        public void ScrollTo(double value, bool animated = true, double? distanceDecay = null)
        {
            Target = Math.Clamp(value, 0, ScrollableExtent);
            this.distanceDecay = distanceDecay ?? default_distance_decay;

            if (!animated)
                Current = Target;
        }

        /// <summary>Scrolls so that the drawable (inside the content) starts at the start of the view.</summary>
        public void ScrollTo(Drawable d, bool animated = true) => ScrollTo(GetChildPosInContent(d), animated);

        /// <summary>Scrolls as little as needed for the drawable to be fully in view.</summary>
        public void ScrollIntoView(Drawable d, bool animated = true)
        {
            float start = GetChildPosInContent(d);
            float end = GetChildPosInContent(d, axis == 0 ? new Vector2(d.DrawWidth, 0) : new Vector2(0, d.DrawHeight));

            if (start < Target)
                ScrollTo(start, animated);
            else if (end > Target + DisplayableContent)
                ScrollTo(end - DisplayableContent, animated);
        }

        public void ScrollToStart(bool animated = true, bool allowDuringDrag = false)
        {
            if (!isDragging || allowDuringDrag)
                ScrollTo(0, animated);
        }

        public void ScrollToEnd(bool animated = true, bool allowDuringDrag = false)
        {
            if (!isDragging || allowDuringDrag)
                ScrollTo(ScrollableExtent, animated);
        }

        /// <summary>Where a point of the drawable (its top-left by default) lies along the scroll direction in the content.</summary>
        public float GetChildPosInContent(Drawable d, Vector2 offset = default)
        {
            Vector2 position = d.ToSpaceOfOtherDrawable(offset, ScrollContent);
            return axis == 0 ? position.X : position.Y;
        }

        #endregion

        #region Input

        protected override bool OnScroll(ScrollEvent e)
        {
            if (ScrollableExtent <= 0)
                return false;

            float delta = axis == 1 || e.ScrollDelta.X == 0 ? e.ScrollDelta.Y : e.ScrollDelta.X;
            ScrollTo(Target - delta * scroll_distance);
            return true;
        }

        protected override bool OnDragStart(DragStartEvent e)
        {
            if (e.Button != MouseButton.Left || ScrollableExtent <= 0)
                return false;

            isDragging = true;
            return true;
        }

        protected override void OnDrag(DragEvent e)
        {
            float delta = axis == 0 ? e.Delta.X : e.Delta.Y;
            scrollDragged(-delta);
        }

        protected override void OnDragEnd(DragEndEvent e)
        {
            isDragging = false;
            ScrollTo(Target);
        }

        /// <summary>Moves the view at once by a dragged amount, up to ClampExtension past either end.</summary>
        private void scrollDragged(double amount)
        {
            Target = Math.Clamp(Target + amount, -ClampExtension, ScrollableExtent + ClampExtension);
            Current = Target;
        }

        #endregion

        protected override void Update()
        {
            base.Update();

            if (!isDragging)
                Target = Math.Clamp(Target, 0, ScrollableExtent);

            double elapsed = Clock?.ElapsedFrameTime ?? 0;
            Current = Target + (Current - Target) * Math.Exp(-distanceDecay * elapsed);
            if (Math.Abs(Current - Target) < 0.5)
                Current = Target;

            if (axis == 0)
                ScrollContent.X = (float)-Current;
            else
                ScrollContent.Y = (float)-Current;

            updateScrollbar();
        }

        private float scrollbarLength = -1;

        private void updateScrollbar()
        {
            float extent = ScrollableExtent;
            float displayable = DisplayableContent;
            bool show = ScrollbarVisible && extent > 0;

            if (show != Scrollbar.Alpha > 0)
                Scrollbar.Alpha = show ? 1 : 0;

            if (!show)
                return;

            float contentLength = displayable + extent;
            float length = Math.Min(displayable, Math.Max(displayable * displayable / contentLength, Math.Min(displayable, 20)));

            if (length != scrollbarLength)
            {
                scrollbarLength = length;
                Scrollbar.ResizeTo(length);
            }

            float position = (float)(Math.Clamp(Current, 0, extent) / extent) * (displayable - length);
            if (axis == 0)
                Scrollbar.X = position;
            else
                Scrollbar.Y = position;
        }

        /// <summary>The bar showing where the view is; dragging it scrolls the content.</summary>
        public abstract partial class ScrollbarContainer : Container
        {
            public Direction ScrollDirection { get; }

            protected ScrollbarContainer(Direction direction)
            {
                ScrollDirection = direction;
            }

            /// <summary>Sets the bar's length along the scroll direction.</summary>
            public virtual void ResizeTo(float val, int duration = 0, Easing easing = Easing.None)
            {
                Vector2 size = Size;
                size[ScrollDirection == Direction.Vertical ? 1 : 0] = val;
                this.ResizeTo(size, duration, easing);
            }

            protected override bool OnMouseDown(MouseDownEvent e) => e.Button == MouseButton.Left;

            protected override bool OnDragStart(DragStartEvent e) => e.Button == MouseButton.Left;

            protected override void OnDrag(DragEvent e)
            {
                if (Parent is not ScrollContainer<T> scroll)
                    return;

                float barLength = ScrollDirection == Direction.Vertical ? DrawHeight : DrawWidth;
                float track = scroll.DisplayableContent - barLength;
                if (track <= 0)
                    return;

                // moving the bar by its track's length scrolls the whole extent
                float delta = ScrollDirection == Direction.Vertical ? e.Delta.Y : e.Delta.X;
                scroll.ScrollTo(scroll.Target + delta * scroll.ScrollableExtent / track, false);
            }
        }
    }
}
