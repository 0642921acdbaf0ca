// A stand-in for osu!framework: a drawable with a public list of children of type T (held in Content).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace osu.Framework.Graphics.Containers
{
    public partial class Container<T> : CompositeDrawable, IContainer, IEnumerable<T>
        where T : Drawable
    {
        /// <summary>The container children are added to; this container itself unless a subclass says otherwise.</summary>
        protected virtual Container<T> Content => this;

        /// <summary>The children, back-most first and front-most last.</summary>
        public IReadOnlyList<T> Children
        {
            get => Content != this ? Content.Children : InternalChildren.Cast<T>().ToList();
            set
            {
                Clear();
                AddRange(value);
            }
        }

        /// <summary>The only child.</summary>
        public T Child
        {
            get
            {
                var children = Children;
                return children.Count == 1 ? children[0] : throw new InvalidOperationException($"{nameof(Child)} needs exactly one child (there are {children.Count}).");
            }
            set
            {
                Clear();
                Add(value);
            }
        }

        public virtual void Add(T drawable)
        {
            if (Content != this)
                Content.Add(drawable);
            else
                AddInternal(drawable);
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (var d in range.ToList())
                Add(d);
        }

        public virtual bool Remove(T drawable, bool disposeImmediately)
        {
            if (Content != this)
                return Content.Remove(drawable, disposeImmediately);

            return RemoveInternal(drawable, disposeImmediately);
        }

        /// <summary>Removes the children that match; returns how many were removed.</summary>
        public int RemoveAll(Predicate<T> match, bool disposeImmediately)
        {
            int removed = 0;
            foreach (var child in Children.Where(c => match(c)).ToList())
            {
                if (Remove(child, disposeImmediately))
                    removed++;
            }

            return removed;
        }

        public void RemoveRange(IEnumerable<T> range, bool disposeImmediately)
        {
            foreach (var d in range.ToList())
                Remove(d, disposeImmediately);
        }

        /// <summary>Removes (and disposes) every child.</summary>
        public void Clear() => Clear(true);

        public virtual void Clear(bool disposeChildren)
        {
            if (Content != null && Content != this)
                Content.Clear(disposeChildren);
            else
                ClearInternal(disposeChildren);
        }

        /// <summary>Whether the drawable is one of the children.</summary>
        public bool Contains(T drawable) => Children.Contains(drawable);

        public int Count => Children.Count;

        public IEnumerator<T> GetEnumerator() => Children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void ChangeChildDepth(T child, float newDepth)
        {
            if (Content != this)
                Content.ChangeChildDepth(child, newDepth);
            else
                ChangeInternalChildDepth(child, newDepth);
        }
    }

    public partial class Container : Container<Drawable>
    {
    }
}
