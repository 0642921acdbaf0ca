// A stand-in for osu!framework: a drawable with children (loading, updating, expiry, depth order, auto-size).
using System;
using System.Collections.Generic;
using System.Linq;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Effects;
using osuTK;

namespace osu.Framework.Graphics.Containers
{
    public partial class CompositeDrawable : Drawable
    {
        private readonly List<Drawable> internalChildren = new List<Drawable>();
        private long nextChildId;

        /// <summary>The children, back-most first and front-most last.</summary>
        protected internal IReadOnlyList<Drawable> InternalChildren
        {
            get => internalChildren;
            set
            {
                ClearInternal();
                AddRangeInternal(value);
            }
        }

        protected internal Drawable InternalChild
        {
            get => internalChildren.Count == 1 ? internalChildren[0] : throw new InvalidOperationException($"{nameof(InternalChild)} needs exactly one child (there are {internalChildren.Count}).");
            set
            {
                ClearInternal();
                AddInternal(value);
            }
        }

        #region Children

        /// <summary>Adds a child; when this drawable is loading or loaded, the child is loaded at once and completes its load on its first update.</summary>
        protected virtual void AddInternal(Drawable drawable)
        {
            ArgumentNullException.ThrowIfNull(drawable);

            if (drawable == this)
                throw new InvalidOperationException("A drawable can not be added to itself.");

            if (drawable.Parent != null && drawable.Parent != this)
                throw new InvalidOperationException($"{drawable} already has a parent ({drawable.Parent}).");

            if (drawable.Parent == this)
                return;

            drawable.Parent = this;
            drawable.ChildId = ++nextChildId;
            insertSorted(drawable);
            Invalidate();

            if (LoadState >= LoadState.Loading)
                drawable.Load(Dependencies);
        }

        protected void AddRangeInternal(IEnumerable<Drawable> range)
        {
            foreach (var d in range.ToList())
                AddInternal(d);
        }

        protected internal bool RemoveInternal(Drawable drawable, bool disposeImmediately)
        {
            if (drawable == null || drawable.Parent != this || !internalChildren.Remove(drawable))
                return false;

            drawable.Parent = null;
            Invalidate();

            if (disposeImmediately)
                drawable.Dispose();

            return true;
        }

        /// <summary>Removes one of this drawable's children (as a child's Parent is a CompositeDrawable).</summary>
        public bool Remove(Drawable drawable, bool disposeImmediately) => RemoveInternal(drawable, disposeImmediately);

        protected internal void ClearInternal(bool disposeChildren = true)
        {
            foreach (var child in internalChildren.ToList())
                RemoveInternal(child, disposeChildren);
        }

        protected internal void ChangeInternalChildDepth(Drawable child, float newDepth) => child.Depth = newDepth;

        /// <summary>Puts a child back in depth order after its depth changed.</summary>
        internal void SortChild(Drawable child)
        {
            if (internalChildren.Remove(child))
            {
                insertSorted(child);
                Invalidate();
            }
        }

        private void insertSorted(Drawable drawable)
        {
            // higher depth further back; equal depth keeps the order of adding (the latest in front)
            int index = internalChildren.FindIndex(c => c.Depth < drawable.Depth || (c.Depth == drawable.Depth && c.ChildId > drawable.ChildId));
            if (index < 0)
                internalChildren.Add(drawable);
            else
                internalChildren.Insert(index, drawable);
        }

        #endregion

        #region Loading and updating

        private IReadOnlyDependencyContainer childDependencies;

        /// <summary>The dependencies the children get; override to cache more for the subtree.</summary>
        protected virtual IReadOnlyDependencyContainer CreateChildDependencies(IReadOnlyDependencyContainer parent) => parent;

        internal override IReadOnlyDependencyContainer CreateDependenciesFor(IReadOnlyDependencyContainer parentDependencies) =>
            childDependencies = CreateChildDependencies(parentDependencies);

        internal override void LoadChildren()
        {
            foreach (var child in internalChildren.ToList())
                child.Load(childDependencies);
        }

        internal override bool UpdateSubTree()
        {
            bool updated = base.UpdateSubTree();
            if (IsDisposed || LoadState < LoadState.Loaded)
                return false;

            foreach (var child in internalChildren.ToList())
            {
                if (child.Parent != this)
                    continue;

                // children whose lifetime has ended are removed and disposed, also while this is not present
                if (child.Clock != null && child.Time.Current >= child.LifetimeEnd)
                {
                    RemoveInternal(child, true);
                    continue;
                }

                if (updated && child.IsAlive)
                    child.UpdateSubTree();
            }

            if (!updated)
                return false;

            UpdateAfterChildren();
            return true;
        }

        /// <summary>Runs each frame after the children were updated.</summary>
        protected virtual void UpdateAfterChildren()
        {
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            base.Dispose(isDisposing);

            foreach (var child in internalChildren.ToList())
                child.Dispose();

            internalChildren.Clear();
        }

        #endregion

        #region Layout

        private Axes autoSizeAxes;

        /// <summary>The axes along which the size follows the children.</summary>
        public Axes AutoSizeAxes
        {
            get => autoSizeAxes;
            set
            {
                autoSizeAxes = value;
                Invalidate();
            }
        }

        internal override Axes LayoutAutoSizeAxes => autoSizeAxes;

        private MarginPadding padding;

        /// <summary>Space between this drawable's edges and its children.</summary>
        public MarginPadding Padding
        {
            get => padding;
            set
            {
                padding = value;
                Invalidate();
            }
        }

        /// <summary>The size the children lay out in: the drawn size less the padding.</summary>
        public Vector2 ChildSize => new Vector2(ChildSizeAxis(0), ChildSizeAxis(1));

        internal float ChildSizeAxis(int axis) => GetDrawSize(axis) - (axis == 0 ? padding.Left + padding.Right : padding.Top + padding.Bottom);

        /// <summary>Where the children's space starts in local space.</summary>
        internal Vector2 ChildOffset => new Vector2(padding.Left, padding.Top);

        internal override float ComputeAutoSize(int axis)
        {
            float max = 0;
            foreach (var child in internalChildren)
            {
                if (child.IsPresent)
                    max = Math.Max(max, child.RequiredParentSizeToFit(axis));
            }

            return max + (axis == 0 ? padding.Left + padding.Right : padding.Top + padding.Bottom);
        }

        /// <summary>With masking and a corner radius, positions in the rounded-off corners are outside.</summary>
        public override bool Contains(Vector2 screenSpacePos)
        {
            if (!Masking || CornerRadius <= 0)
                return base.Contains(screenSpacePos);

            Vector2 local = ToLocalSpace(screenSpacePos);
            Vector2 drawSize = DrawSize;
            float radius = Math.Min(CornerRadius, Math.Min(drawSize.X, drawSize.Y) / 2);

            if (local.X < 0 || local.Y < 0 || local.X > drawSize.X || local.Y > drawSize.Y)
                return false;

            float dx = Math.Max(Math.Max(radius - local.X, local.X - (drawSize.X - radius)), 0);
            float dy = Math.Max(Math.Max(radius - local.Y, local.Y - (drawSize.Y - radius)), 0);
            return dx * dx + dy * dy <= radius * radius;
        }

        #endregion

        #region Appearance

        /// <summary>Whether children are clipped to this drawable's shape.</summary>
        public bool Masking { get; set; }

        public float CornerRadius { get; set; }

        public ColourInfo BorderColour { get; set; } = Colour4.Black;

        public float BorderThickness { get; set; }

        public EdgeEffectParameters EdgeEffect { get; set; }

        #endregion
    }
}
