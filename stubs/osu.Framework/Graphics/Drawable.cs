// A stand-in for osu!framework: the base of everything in the scene graph (life cycle, layout, transforms, scheduling).
using System;
using System.Collections.Generic;
using System.Linq;
using osu.Framework.Allocation;
using osu.Framework.Development;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Layout;
using osu.Framework.Threading;
using osu.Framework.Timing;
using osuTK;

namespace osu.Framework.Graphics
{
    public abstract partial class Drawable : IDrawable, IDisposable
    {
        #region Identity

        public string Name { get; set; } = string.Empty;

        private float depth;

        /// <summary>Higher depth is further back; among siblings the front-most comes last.</summary>
        public float Depth
        {
            get => depth;
            set
            {
                if (depth == value)
                    return;

                depth = value;
                Parent?.SortChild(this);
            }
        }

        /// <summary>The order in which this drawable was added to its parent.</summary>
        internal long ChildId;

        public CompositeDrawable Parent { get; internal set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? GetType().Name : $"{Name} ({GetType().Name})";

        #endregion

        #region Life cycle

        public LoadState LoadState { get; private set; }

        /// <summary>Whether the drawable is loaded and LoadComplete has run.</summary>
        public bool IsLoaded => LoadState >= LoadState.Loaded;

        public bool IsDisposed { get; private set; }

        /// <summary>The dependencies this drawable was loaded with (for a composite, the ones it gives its children).</summary>
        protected internal IReadOnlyDependencyContainer Dependencies { get; private set; }

        public event Action<Drawable> OnLoadComplete;

        public event Action<Drawable> OnUpdate;

        /// <summary>Injects dependencies, runs the [BackgroundDependencyLoader] methods and loads the children.</summary>
        internal void Load(IReadOnlyDependencyContainer dependencies)
        {
            if (LoadState >= LoadState.Loading || IsDisposed)
                return;

            LoadState = LoadState.Loading;

            var registry = DependencyActivator.ActivatorRegistry;
            if (!registry.IsRegistered(GetType()))
            {
                RegisterForDependencyActivation(registry);
                registry.Register(GetType(), null, null);
            }

            Dependencies = CreateDependenciesFor(dependencies);
            DependencyActivator.Activate(this, Dependencies);
            LoadChildren();

            LoadState = LoadState.Ready;
        }

        /// <summary>The dependencies this drawable injects from; a composite wraps them through CreateChildDependencies.</summary>
        internal virtual IReadOnlyDependencyContainer CreateDependenciesFor(IReadOnlyDependencyContainer parentDependencies) => parentDependencies;

        internal virtual void LoadChildren()
        {
        }

        /// <summary>Lets a type register itself before its dependencies are injected (injection itself is by reflection).</summary>
        public virtual void RegisterForDependencyActivation(IDependencyActivatorRegistry registry)
        {
        }

        /// <summary>Runs on the first update after loading, before the first Update.</summary>
        protected virtual void LoadComplete()
        {
        }

        /// <summary>Runs once a frame while the drawable is alive and present.</summary>
        protected virtual void Update()
        {
        }

        /// <summary>Runs the frame for this drawable: clock, LoadComplete, transforms, then, while present, scheduled work and Update.
        /// False when not updated or not present.</summary>
        internal virtual bool UpdateSubTree()
        {
            if (IsDisposed || LoadState < LoadState.Ready)
                return false;

            customClock?.ProcessFrame();

            if (LoadState == LoadState.Ready)
            {
                LoadState = LoadState.Loaded;
                LoadComplete();
                OnLoadComplete?.Invoke(this);
            }

            UpdateTransforms(Time.Current);
            if (!IsPresent)
                return false;

            scheduler?.Update();
            Update();
            OnUpdate?.Invoke(this);
            return true;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            OnUpdate = null;
            OnLoadComplete = null;
            scheduler?.CancelDelayedTasks();
            transforms.Clear();
        }

        #endregion

        #region Lifetime

        public double LifetimeStart { get; set; } = double.MinValue;

        public double LifetimeEnd { get; set; } = double.MaxValue;

        /// <summary>Whether the current time lies within LifetimeStart..LifetimeEnd.</summary>
        public bool IsAlive
        {
            get
            {
                if (Clock == null)
                    return true;

                double time = Time.Current;
                return time >= LifetimeStart && time < LifetimeEnd;
            }
        }

        /// <summary>Ends the lifetime when the last transform ends; the parent then removes and disposes the drawable.</summary>
        public void Expire(bool calculateLifetimeStart = false)
        {
            if (calculateLifetimeStart)
            {
                double min = double.MaxValue;
                foreach (var t in transforms)
                    min = Math.Min(min, t.StartTime);

                LifetimeStart = transforms.Count == 0 ? double.MinValue : min;
            }

            LifetimeEnd = LatestTransformEndTime;
        }

        #endregion

        #region Time and scheduling

        private IFrameBasedClock customClock;

        /// <summary>The clock of this drawable: its own if one was set, else its parent's.</summary>
        public IFrameBasedClock Clock
        {
            get => customClock ?? Parent?.Clock ?? RootClock;
            set => customClock = value;
        }

        /// <summary>The clock of the root of the tree (set by the host).</summary>
        internal IFrameBasedClock RootClock;

        public FrameTimeInfo Time => Clock?.TimeInfo ?? new FrameTimeInfo();

        private Scheduler scheduler;

        /// <summary>Work queued here runs on this drawable's next update.</summary>
        public Scheduler Scheduler => scheduler ??= new Scheduler(() => ThreadSafety.IsUpdateThread, new DrawableClock(this));

        /// <summary>Runs the action on this drawable's next update.</summary>
        public ScheduledDelegate Schedule(Action action) => Scheduler.Add(action);

        private class DrawableClock : IClock
        {
            private readonly Drawable drawable;

            public DrawableClock(Drawable drawable)
            {
                this.drawable = drawable;
            }

            public double CurrentTime => drawable.Clock?.CurrentTime ?? 0;

            public double Rate => drawable.Clock?.Rate ?? 1;

            public bool IsRunning => drawable.Clock?.IsRunning ?? false;
        }

        #endregion

        #region Transforms

        private readonly List<Transform> transforms = new List<Transform>();
        private static long transformOrder;
        private double transformDelay;
        private double? absoluteSequenceStart;

        /// <summary>The transforms still to run, in start order.</summary>
        public IEnumerable<Transform> Transforms => transforms.ToArray();

        /// <summary>The time new transforms start at: now (or the start of an absolute sequence), plus any delay in effect.</summary>
        public double TransformStartTime => (absoluteSequenceStart ?? Clock?.CurrentTime ?? 0) + transformDelay;

        /// <summary>The end of the last transform (or TransformStartTime when later).</summary>
        public double LatestTransformEndTime
        {
            get
            {
                double max = TransformStartTime;
                foreach (var t in transforms)
                    max = Math.Max(max, t.EndTime);
                return max;
            }
        }

        /// <summary>Within the using block, new transforms start delay milliseconds later.</summary>
        public IDisposable BeginDelayedSequence(double delay, bool recursive = true)
        {
            var affected = affectedBySequence(recursive);
            foreach (var d in affected)
                d.transformDelay += delay;

            return new InvokeOnDisposal(() =>
            {
                foreach (var d in affected)
                    d.transformDelay -= delay;
            });
        }

        /// <summary>Within the using block, new transforms start at the given time.</summary>
        public IDisposable BeginAbsoluteSequence(double newTransformStartTime, bool recursive = true)
        {
            var affected = affectedBySequence(recursive);
            var previous = affected.Select(d => (d.absoluteSequenceStart, d.transformDelay)).ToArray();

            foreach (var d in affected)
            {
                d.absoluteSequenceStart = newTransformStartTime;
                d.transformDelay = 0;
            }

            return new InvokeOnDisposal(() =>
            {
                for (int i = 0; i < affected.Count; i++)
                    (affected[i].absoluteSequenceStart, affected[i].transformDelay) = previous[i];
            });
        }

        private List<Drawable> affectedBySequence(bool recursive)
        {
            var list = new List<Drawable> { this };
            if (recursive && this is CompositeDrawable composite)
            {
                foreach (var child in composite.InternalChildren)
                    list.AddRange(child.affectedBySequence(true));
            }

            return list;
        }

        /// <summary>Adds a transform; without a clock (not loaded yet) it reaches its end value at once.</summary>
        internal void AddTransform(Transform transform)
        {
            if (transform.TargetMember != null)
                removeTransforms(transforms.Where(t => t.TargetMember == transform.TargetMember && t.StartTime > transform.StartTime).ToList());

            if (transform.Order == 0)
                transform.Order = ++transformOrder;
            insertSorted(transform);

            if (Clock == null)
            {
                transform.LoopDelay = 0;
                processTransform(transform, transform.EndTime);
                return;
            }

            if (transform.StartTime < Time.Current || transform.EndTime <= Time.Current)
                processTransform(transform, Time.Current);
        }

        private void insertSorted(Transform transform)
        {
            int index = transforms.FindIndex(t => t.StartTime > transform.StartTime || (t.StartTime == transform.StartTime && t.Order > transform.Order));
            if (index < 0)
                transforms.Add(transform);
            else
                transforms.Insert(index, transform);
        }

        /// <summary>Applies the transforms for the given time.</summary>
        internal void UpdateTransforms(double time)
        {
            if (transforms.Count == 0)
                return;

            foreach (var transform in transforms.ToArray())
            {
                if (transform.StartTime > time)
                    break;

                if (transforms.Contains(transform))
                    processTransform(transform, time);
            }
        }

        private void processTransform(Transform transform, double time)
        {
            while (time >= transform.StartTime)
            {
                if (!transform.HasStartValue)
                {
                    transform.ReadIntoStartValue();
                    transform.HasStartValue = true;

                    // a transform that starts replaces the still-running ones of the same member that started before it
                    if (transform.TargetMember != null)
                    {
                        removeTransforms(transforms.Where(t => t != transform && t.TargetMember == transform.TargetMember && t.HasStartValue
                                                               && (t.StartTime < transform.StartTime || (t.StartTime == transform.StartTime && t.Order < transform.Order))
                                                               && t.EndTime > transform.StartTime).ToList());
                    }
                }

                transform.Apply(time);

                if (time < transform.EndTime)
                    return;

                if (transform.IsLooping)
                {
                    transforms.Remove(transform);
                    transform.StartTime += transform.LoopDelay;
                    transform.EndTime += transform.LoopDelay;
                    transform.HasStartValue = false;

                    if (transform.LoopsRemaining > 0)
                        transform.LoopsRemaining--;
                    else if (time - transform.EndTime > transform.LoopDelay)
                    {
                        // far behind: skip the iterations that ended long ago
                        double skip = Math.Floor((time - transform.EndTime) / transform.LoopDelay) * transform.LoopDelay;
                        transform.StartTime += skip;
                        transform.EndTime += skip;
                    }

                    insertSorted(transform);
                    continue;
                }

                transforms.Remove(transform);
                transform.Completed = true;
                transform.Sequence?.TransformCompleted(transform);
                return;
            }
        }

        private void removeTransforms(List<Transform> toRemove)
        {
            foreach (var t in toRemove)
            {
                transforms.Remove(t);
                t.Sequence?.TransformAborted(t);
            }
        }

        /// <summary>Changes a property or field of this drawable, found by name, to the value over the duration.</summary>
        protected TransformSequence<Drawable> TransformTo<TValue>(string propertyOrFieldName, TValue newValue, double duration = 0, Easing easing = Easing.None) =>
            TransformableExtensions.TransformTo(this, propertyOrFieldName, newValue, duration, easing);

        /// <summary>Removes transforms (of one member, when given) without applying them further.</summary>
        public virtual void ClearTransforms(bool propagateChildren = false, string targetMember = null)
        {
            removeTransforms(transforms.Where(t => targetMember == null || t.TargetMember == targetMember).ToList());

            if (propagateChildren && this is CompositeDrawable composite)
            {
                foreach (var child in composite.InternalChildren)
                    child.ClearTransforms(true, targetMember);
            }
        }

        /// <summary>Applies the end values of the transforms (of one member, when given) at once.</summary>
        public virtual void FinishTransforms(bool propagateChildren = false, string targetMember = null)
        {
            foreach (var t in transforms.Where(t => targetMember == null || t.TargetMember == targetMember).ToList())
            {
                if (!t.HasStartValue)
                {
                    t.ReadIntoStartValue();
                    t.HasStartValue = true;
                }

                t.Apply(t.EndTime);
                transforms.Remove(t);
                t.Completed = true;
                t.Sequence?.TransformCompleted(t);
            }

            if (propagateChildren && this is CompositeDrawable composite)
            {
                foreach (var child in composite.InternalChildren)
                    child.FinishTransforms(true, targetMember);
            }
        }

        #endregion

        #region Appearance

        private float alpha = 1;

        public float Alpha
        {
            get => alpha;
            set
            {
                if (alpha == value)
                    return;

                // only a change of presence (visible or not) can move anything
                bool presenceChanged = alpha > visibility_cutoff != value > visibility_cutoff;
                alpha = value;
                if (presenceChanged)
                    Invalidate();
            }
        }

        private ColourInfo colour = Colour4.White;

        public virtual ColourInfo Colour
        {
            get => colour;
            set => colour = value;
        }

        private bool alwaysPresent;

        /// <summary>Whether the drawable counts as present (for layout and input) even when fully transparent.</summary>
        public bool AlwaysPresent
        {
            get => alwaysPresent;
            set
            {
                alwaysPresent = value;
                Invalidate();
            }
        }

        public BlendingParameters Blending { get; set; }

        /// <summary>Whether the drawable takes part in layout and input: visible and not scaled to nothing.</summary>
        public virtual bool IsPresent => AlwaysPresent || (Alpha > visibility_cutoff && Scale.X != 0 && Scale.Y != 0);

        private const float visibility_cutoff = 0.0001f;

        public virtual void Show() => this.FadeIn();

        public virtual void Hide() => this.FadeOut();

        /// <summary>What the renderer would draw for this drawable; nothing is drawn headless, so nothing asks for it.</summary>
        protected virtual DrawNode CreateDrawNode() => null;

        /// <summary>Marks the layout for recomputation.</summary>
        public bool Invalidate(Invalidation invalidation = Invalidation.All)
        {
            LayoutVersion++;
            return true;
        }

        #endregion

        #region Layout properties

        /// <summary>Bumped on every change that can move or resize anything; cached layout is valid while it is unchanged.</summary>
        internal static long LayoutVersion;

        private Vector2 position;

        public Vector2 Position
        {
            get => position;
            set
            {
                if (position == value)
                    return;

                position = value;
                Invalidate();
            }
        }

        public float X
        {
            get => position.X;
            set => Position = new Vector2(value, position.Y);
        }

        public float Y
        {
            get => position.Y;
            set => Position = new Vector2(position.X, value);
        }

        private Axes relativePositionAxes;

        public Axes RelativePositionAxes
        {
            get => relativePositionAxes;
            set
            {
                relativePositionAxes = value;
                Invalidate();
            }
        }

        private Vector2 size;

        /// <summary>The size as set (relative where RelativeSizeAxes say so); an auto-sized axis reads its computed size.</summary>
        public Vector2 Size
        {
            get => new Vector2(Width, Height);
            set
            {
                if (size == value)
                    return;

                size = value;
                Invalidate();
            }
        }

        /// <summary>The size as stored by the setters (0 on an axis nobody set).</summary>
        internal Vector2 SizeAsSet => size;

        public float Width
        {
            get => (LayoutAutoSizeAxes & Axes.X) != 0 ? GetDrawSize(0) : size.X;
            set => Size = new Vector2(value, size.Y);
        }

        public float Height
        {
            get => (LayoutAutoSizeAxes & Axes.Y) != 0 ? GetDrawSize(1) : size.Y;
            set => Size = new Vector2(size.X, value);
        }

        private Axes relativeSizeAxes;

        public Axes RelativeSizeAxes
        {
            get => relativeSizeAxes;
            set
            {
                if (relativeSizeAxes == value)
                    return;

                // a newly relative axis starts filling its parent, as a size of 0 would hide it
                if ((value & Axes.X) != 0 && (relativeSizeAxes & Axes.X) == 0 && size.X == 0) size.X = 1;
                if ((value & Axes.Y) != 0 && (relativeSizeAxes & Axes.Y) == 0 && size.Y == 0) size.Y = 1;

                relativeSizeAxes = value;
                Invalidate();
            }
        }

        private MarginPadding margin;

        /// <summary>Space kept around the drawable, inside its parent.</summary>
        public MarginPadding Margin
        {
            get => margin;
            set
            {
                margin = value;
                Invalidate();
            }
        }

        private Vector2 scale = Vector2.One;

        public Vector2 Scale
        {
            get => scale;
            set
            {
                if (scale == value)
                    return;

                scale = value;
                Invalidate();
            }
        }

        private float rotation;

        /// <summary>Rotation in degrees, clockwise, around the origin.</summary>
        public float Rotation
        {
            get => rotation;
            set
            {
                if (rotation == value)
                    return;

                rotation = value;
                Invalidate();
            }
        }

        private Vector2 shear;

        public Vector2 Shear
        {
            get => shear;
            set
            {
                shear = value;
                Invalidate();
            }
        }

        private Anchor anchor = Anchor.TopLeft;

        /// <summary>The point of the parent the position is measured from.</summary>
        public Anchor Anchor
        {
            get => anchor;
            set
            {
                anchor = value;
                Invalidate();
            }
        }

        private Anchor origin = Anchor.TopLeft;

        /// <summary>The point of this drawable placed at the position (and the centre of scale and rotation).</summary>
        public virtual Anchor Origin
        {
            get => origin;
            set
            {
                origin = value;
                Invalidate();
            }
        }

        private Vector2? originPosition;

        /// <summary>The origin as a point in this drawable's own space; setting it replaces the Origin anchor.</summary>
        public Vector2 OriginPosition
        {
            get => originPosition ?? RelativePosition(Origin) * DrawSize;
            set
            {
                originPosition = value;
                Invalidate();
            }
        }

        /// <summary>The origin relative to the draw size, from OriginPosition when it was set, else from Origin.</summary>
        internal Vector2 RelativeOriginPosition => originPosition is Vector2 custom
            ? new Vector2(DrawSize.X == 0 ? 0 : custom.X / DrawSize.X, DrawSize.Y == 0 ? 0 : custom.Y / DrawSize.Y)
            : RelativePosition(Origin);

        private FillMode fillMode;

        /// <summary>With RelativeSizeAxes both, how the drawable keeps FillAspectRatio inside the space its relative size gives.</summary>
        public FillMode FillMode
        {
            get => fillMode;
            set
            {
                fillMode = value;
                Invalidate();
            }
        }

        private float fillAspectRatio = 1;

        /// <summary>Width divided by height kept by FillMode Fit and Fill.</summary>
        public float FillAspectRatio
        {
            get => fillAspectRatio;
            set
            {
                fillAspectRatio = value;
                Invalidate();
            }
        }

        #endregion

        #region Layout computation

        /// <summary>The axes whose size the drawable computes itself (from its content).</summary>
        internal virtual Axes LayoutAutoSizeAxes => Axes.None;

        /// <summary>The size along the axis (0 = X, 1 = Y) computed from the content, for an auto-sized axis.</summary>
        internal virtual float ComputeAutoSize(int axis) => 0;

        private readonly long[] drawSizeVersion = { -1, -1 };
        private readonly float[] drawSizeCache = new float[2];

        /// <summary>The parent size used for relative sizing of the root (the host's window).</summary>
        internal Vector2 RootParentSize;

        internal float ParentChildSize(int axis) => Parent?.ChildSizeAxis(axis) ?? (axis == 0 ? RootParentSize.X : RootParentSize.Y);

        /// <summary>The drawn size along one axis (0 = X, 1 = Y).</summary>
        internal float GetDrawSize(int axis)
        {
            if (drawSizeVersion[axis] == LayoutVersion)
                return drawSizeCache[axis];

            long version = LayoutVersion;
            float value = computeDrawSize(axis);
            drawSizeCache[axis] = value;
            drawSizeVersion[axis] = version;
            return value;
        }

        private float computeDrawSize(int axis)
        {
            Axes ax = axis == 0 ? Axes.X : Axes.Y;

            if ((LayoutAutoSizeAxes & ax) != 0)
                return ComputeAutoSize(axis);

            if ((relativeSizeAxes & ax) == 0)
                return axis == 0 ? size.X : size.Y;

            if (fillMode != FillMode.Stretch && relativeSizeAxes == Axes.Both)
            {
                float w = size.X * ParentChildSize(0);
                float h = size.Y * ParentChildSize(1);

                if (h > 0 && fillAspectRatio > 0)
                {
                    bool wider = w / h > fillAspectRatio;
                    if (fillMode == FillMode.Fit ? wider : !wider)
                        w = h * fillAspectRatio;
                    else
                        h = w / fillAspectRatio;
                }

                return axis == 0 ? w : h;
            }

            return (axis == 0 ? size.X : size.Y) * ParentChildSize(axis);
        }

        /// <summary>The size the drawable is drawn at (before Scale).</summary>
        public Vector2 DrawSize => new Vector2(GetDrawSize(0), GetDrawSize(1));

        public float DrawWidth => GetDrawSize(0);

        public float DrawHeight => GetDrawSize(1);

        /// <summary>The position in the parent's content space, with relative axes resolved.</summary>
        public Vector2 DrawPosition => new Vector2(resolvedPosition(0), resolvedPosition(1));

        /// <summary>The drawn rectangle in local space.</summary>
        public RectangleF DrawRectangle => new RectangleF(0, 0, GetDrawSize(0), GetDrawSize(1));

        private float resolvedPosition(int axis)
        {
            Axes ax = axis == 0 ? Axes.X : Axes.Y;
            float p = axis == 0 ? position.X : position.Y;
            return (relativePositionAxes & ax) != 0 ? p * ParentChildSize(axis) : p;
        }

        internal static Vector2 RelativePosition(Anchor anchor)
        {
            float x = (anchor & Anchor.x1) != 0 ? 0.5f : (anchor & Anchor.x2) != 0 ? 1 : 0;
            float y = (anchor & Anchor.y1) != 0 ? 0.5f : (anchor & Anchor.y2) != 0 ? 1 : 0;
            return new Vector2(x, y);
        }

        /// <summary>
        /// The smallest parent content size along the axis that holds this drawable with its margin, given its anchor
        /// (0 when the drawable is relatively sized along it, as it then follows the parent).
        /// </summary>
        internal float RequiredParentSizeToFit(int axis)
        {
            Axes ax = axis == 0 ? Axes.X : Axes.Y;
            if ((relativeSizeAxes & ax) != 0)
                return 0;

            float s = GetDrawSize(axis) * Math.Abs(axis == 0 ? scale.X : scale.Y);
            float marginTotal = axis == 0 ? margin.Left + margin.Right : margin.Top + margin.Bottom;
            float p = (relativePositionAxes & ax) != 0 ? 0 : axis == 0 ? position.X : position.Y;
            float relAnchor = axis == 0 ? RelativePosition(anchor).X : RelativePosition(anchor).Y;
            float relOrigin = axis == 0 ? RelativeOriginPosition.X : RelativeOriginPosition.Y;

            float start = p - relOrigin * (s + marginTotal);
            float end = start + s + marginTotal;

            float required = 0;
            if (relAnchor < 1)
                required = Math.Max(required, end / (1 - relAnchor));
            if (relAnchor > 0)
                required = Math.Max(required, -start / relAnchor);
            return required;
        }

        /// <summary>The extent (with margin and scale) this drawable takes in a flow along the axis.</summary>
        internal float LayoutExtent(int axis) =>
            GetDrawSize(axis) * Math.Abs(axis == 0 ? scale.X : scale.Y) + (axis == 0 ? margin.Left + margin.Right : margin.Top + margin.Bottom);

        /// <summary>The position that puts the top-left of this drawable's margin box at the target, in its parent's content space.</summary>
        internal float PositionForLayoutTarget(int axis, float target)
        {
            float relAnchor = axis == 0 ? RelativePosition(anchor).X : RelativePosition(anchor).Y;
            float relOrigin = axis == 0 ? RelativeOriginPosition.X : RelativeOriginPosition.Y;
            return target - relAnchor * ParentChildSize(axis) + relOrigin * LayoutExtent(axis);
        }

        private long toParentVersion = -1;
        private Matrix3 toParentCache;

        /// <summary>Maps local space to the parent's local space (its padding included).</summary>
        internal Matrix3 ToParentMatrix
        {
            get
            {
                if (toParentVersion == LayoutVersion)
                    return toParentCache;

                long version = LayoutVersion;

                Vector2 drawSize = DrawSize;
                Vector2 relOrigin = RelativeOriginPosition;
                Vector2 childSize = new Vector2(ParentChildSize(0), ParentChildSize(1));
                Vector2 anchorPosition = RelativePosition(anchor) * childSize;
                Vector2 marginOffset = new Vector2(margin.Left - relOrigin.X * (margin.Left + margin.Right), margin.Top - relOrigin.Y * (margin.Top + margin.Bottom));
                Vector2 padding = Parent?.ChildOffset ?? Vector2.Zero;
                Vector2 translation = anchorPosition + DrawPosition + marginOffset + padding;

                Matrix3 m = Matrix3.CreateTranslation(-relOrigin.X * drawSize.X, -relOrigin.Y * drawSize.Y) * Matrix3.CreateScale(scale.X, scale.Y);
                if (shear != Vector2.Zero)
                    m *= Matrix3.CreateShear(-shear.X, -shear.Y);
                if (rotation != 0)
                    m *= Matrix3.CreateRotationZ(MathHelper.DegreesToRadians(rotation));
                m *= Matrix3.CreateTranslation(translation.X, translation.Y);

                toParentCache = m;
                toParentVersion = version;
                return m;
            }
        }

        private long drawMatrixVersion = -1;
        private Matrix3 drawMatrixCache;
        private Matrix3 drawMatrixInverseCache;

        /// <summary>Maps local space to screen space.</summary>
        internal Matrix3 DrawMatrix
        {
            get
            {
                if (drawMatrixVersion != LayoutVersion)
                {
                    long version = LayoutVersion;
                    Matrix3 m = ToParentMatrix;
                    if (Parent != null)
                        m *= Parent.DrawMatrix;

                    drawMatrixCache = m;
                    drawMatrixInverseCache = m.Inverted();
                    drawMatrixVersion = version;
                }

                return drawMatrixCache;
            }
        }

        /// <summary>Maps screen space to local space.</summary>
        internal Matrix3 DrawMatrixInverse
        {
            get
            {
                _ = DrawMatrix;
                return drawMatrixInverseCache;
            }
        }

        public Quad ScreenSpaceDrawQuad => Quad.FromRectangle(DrawRectangle) * DrawMatrix;

        /// <summary>The axis-aligned box around the drawable in its parent's space.</summary>
        public virtual RectangleF BoundingBox => (Quad.FromRectangle(DrawRectangle) * ToParentMatrix).AABBFloat;

        public Vector2 ToScreenSpace(Vector2 input) => Vector2Extensions.Transform(input, DrawMatrix);

        public Vector2 ToLocalSpace(Vector2 screenSpacePos) => Vector2Extensions.Transform(screenSpacePos, DrawMatrixInverse);

        public Vector2 ToSpaceOfOtherDrawable(Vector2 input, Drawable other) => other.ToLocalSpace(ToScreenSpace(input));

        /// <summary>Whether the screen-space point lies on this drawable.</summary>
        public virtual bool Contains(Vector2 screenSpacePos) => ScreenSpaceDrawQuad.Contains(screenSpacePos);

        /// <summary>The nearest parent of the given type.</summary>
        public T FindClosestParent<T>() where T : class, IDrawable
        {
            for (CompositeDrawable p = Parent; p != null; p = p.Parent)
            {
                if (p is T found)
                    return found;
            }

            return null;
        }

        #endregion
    }
}
