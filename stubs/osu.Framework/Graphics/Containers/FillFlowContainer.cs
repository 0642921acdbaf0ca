// A stand-in for osu!framework: a container that places its children one after another, wrapping in the Full direction.
using System;
using System.Collections.Generic;
using System.Linq;
using osuTK;

namespace osu.Framework.Graphics.Containers
{
    public enum FillDirection
    {
        /// <summary>Left to right, wrapping into new rows when the width is used up.</summary>
        Full,

        /// <summary>Left to right in one row.</summary>
        Horizontal,

        /// <summary>Top to bottom in one column.</summary>
        Vertical,
    }

    public class FillFlowContainer<T> : Container<T>
        where T : Drawable
    {
        private FillDirection direction = FillDirection.Full;

        public FillDirection Direction
        {
            get => direction;
            set
            {
                direction = value;
                Invalidate();
            }
        }

        private Vector2 spacing;

        /// <summary>The gap between neighbouring children (X) and between rows (Y).</summary>
        public Vector2 Spacing
        {
            get => spacing;
            set
            {
                spacing = value;
                Invalidate();
            }
        }

        private Vector2 maximumSize;

        /// <summary>The largest size an auto-sized axis grows to (0 for no limit); a Full flow that auto-sizes X wraps at MaximumSize.X.</summary>
        public Vector2 MaximumSize
        {
            get => maximumSize;
            set
            {
                maximumSize = value;
                Invalidate();
            }
        }

        /// <summary>Whether the child starts a new row even when it would fit on the current one.</summary>
        internal virtual bool ForceNewRow(Drawable child) => false;

        /// <summary>The children that take part in the flow (the present ones), in the order they were added.</summary>
        public IEnumerable<T> FlowingChildren => InternalChildren.OfType<T>().Where(c => c.IsPresent).OrderBy(c => c.ChildId);

        private struct Placement
        {
            public Drawable Child;
            public int Row;
            public float MainOffset;
        }

        private class Flow
        {
            public readonly List<Placement> Placements = new List<Placement>();
            public readonly List<(float Offset, float Length, float Thickness)> Rows = new List<(float, float, float)>();
            public Vector2 Total;
        }

        private float extent(Drawable child, int axis)
        {
            Axes ax = axis == 0 ? Axes.X : Axes.Y;
            // a child sized relative to an axis this flow sizes by its children takes no room along it
            if ((AutoSizeAxes & ax) != 0 && (child.RelativeSizeAxes & ax) != 0)
                return 0;

            return child.LayoutExtent(axis);
        }

        /// <summary>Rows of children with their offsets; sizes only (no positions), so auto-size can use it.</summary>
        private Flow computeFlow()
        {
            var flow = new Flow();
            bool vertical = direction == FillDirection.Vertical;
            int main = vertical ? 1 : 0;
            int cross = 1 - main;
            float mainSpacing = vertical ? spacing.Y : spacing.X;
            float crossSpacing = vertical ? spacing.X : spacing.Y;

            // only the Full direction wraps; a vertical flow is a single line along Y
            float limit = float.PositiveInfinity;
            if (direction == FillDirection.Full)
            {
                if ((AutoSizeAxes & Axes.X) == 0)
                    limit = ChildSizeAxis(0);
                else if (maximumSize.X > 0)
                    limit = maximumSize.X - Padding.Left - Padding.Right;
            }

            float cursor = 0, rowOffset = 0, rowThickness = 0, rowLength = 0;
            int row = 0;
            bool rowEmpty = true;

            foreach (var child in FlowingChildren)
            {
                float length = extent(child, main);
                float thickness = extent(child, cross);

                if (!rowEmpty && (cursor + length > limit + 0.001f || ForceNewRow(child)))
                {
                    flow.Rows.Add((rowOffset, rowLength, rowThickness));
                    rowOffset += rowThickness + crossSpacing;
                    cursor = rowThickness = rowLength = 0;
                    row++;
                    rowEmpty = true;
                }

                flow.Placements.Add(new Placement { Child = child, Row = row, MainOffset = cursor });
                rowLength = cursor + length;
                cursor += length + mainSpacing;
                rowThickness = Math.Max(rowThickness, thickness);
                rowEmpty = false;
            }

            if (!rowEmpty)
                flow.Rows.Add((rowOffset, rowLength, rowThickness));

            float totalMain = flow.Rows.Count == 0 ? 0 : flow.Rows.Max(r => r.Length);
            float totalCross = flow.Rows.Count == 0 ? 0 : flow.Rows[^1].Offset + flow.Rows[^1].Thickness;
            flow.Total = vertical ? new Vector2(totalCross, totalMain) : new Vector2(totalMain, totalCross);
            return flow;
        }

        internal override float ComputeAutoSize(int axis)
        {
            float total = axis == 0 ? computeFlow().Total.X : computeFlow().Total.Y;
            float size = total + (axis == 0 ? Padding.Left + Padding.Right : Padding.Top + Padding.Bottom);
            float maximum = axis == 0 ? maximumSize.X : maximumSize.Y;
            return maximum > 0 ? Math.Min(size, maximum) : size;
        }

        private long laidOutVersion = -1;

        /// <summary>Moves the children to their places in the flow.</summary>
        private void layoutChildren()
        {
            if (laidOutVersion == LayoutVersion)
                return;

            var flow = computeFlow();
            bool vertical = direction == FillDirection.Vertical;
            int main = vertical ? 1 : 0;
            int cross = 1 - main;
            Vector2 childSize = ChildSize;
            float totalCross = vertical ? flow.Total.X : flow.Total.Y;
            float childMain = main == 0 ? childSize.X : childSize.Y;
            float childCross = cross == 0 ? childSize.X : childSize.Y;

            foreach (var p in flow.Placements)
            {
                var row = flow.Rows[p.Row];
                Vector2 relAnchor = RelativePosition(p.Child.Anchor);
                float anchorMain = main == 0 ? relAnchor.X : relAnchor.Y;
                float anchorCross = cross == 0 ? relAnchor.X : relAnchor.Y;

                // a row sits where the children's anchor puts it; a child sits in its row the same way
                float targetMain = p.MainOffset + anchorMain * (childMain - row.Length);
                float targetCross = row.Offset + anchorCross * (childCross - totalCross) + anchorCross * (row.Thickness - extent(p.Child, cross));

                float mainPosition = (p.Child.RelativePositionAxes & (main == 0 ? Axes.X : Axes.Y)) != 0 ? 0 : p.Child.PositionForLayoutTarget(main, targetMain);
                float crossPosition = (p.Child.RelativePositionAxes & (cross == 0 ? Axes.X : Axes.Y)) != 0 ? 0 : p.Child.PositionForLayoutTarget(cross, targetCross);

                Vector2 position = main == 0 ? new Vector2(mainPosition, crossPosition) : new Vector2(crossPosition, mainPosition);
                if (Vector2.DistanceSquared(position, p.Child.Position) > 1e-6f)
                    p.Child.Position = position;
            }

            laidOutVersion = LayoutVersion;
        }

        internal override bool UpdateSubTree()
        {
            if (!base.UpdateSubTree())
                return false;

            layoutChildren();
            return true;
        }

        protected override void LoadComplete()
        {
            base.LoadComplete();
            layoutChildren();
        }
    }

    public class FillFlowContainer : FillFlowContainer<Drawable>
    {
    }
}
