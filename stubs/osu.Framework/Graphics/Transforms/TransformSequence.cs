// A stand-in for osu!framework: a chain of transforms on one drawable (Then, Delay, Loop, OnComplete, Expire, Schedule).
using System;
using System.Collections.Generic;
using System.Linq;

namespace osu.Framework.Graphics.Transforms
{
    internal interface ITransformSequence
    {
        void TransformCompleted(Transform transform);

        void TransformAborted(Transform transform);
    }

    public class TransformSequence<T> : ITransformSequence
        where T : Drawable
    {
        private readonly T origin;
        private readonly List<Transform> transforms = new List<Transform>();
        private readonly double startTime;

        /// <summary>The time transforms appended next start at.</summary>
        private double currentTime;

        /// <summary>The latest end time of the transforms in the sequence.</summary>
        private double endTime;

        private Action<T> onComplete;
        private bool completed;
        private bool aborted;
        private bool looping;

        internal TransformSequence(T origin)
        {
            this.origin = origin;
            startTime = currentTime = endTime = origin.TransformStartTime;
        }

        /// <summary>Adds a transform starting now (at the sequence's current time) and lasting duration.</summary>
        internal TransformSequence<T> Add(Transform transform, double duration, Easing easing)
        {
            transform.StartTime = currentTime;
            transform.EndTime = currentTime + Math.Max(0, duration);
            transform.Easing = easing;
            transform.Sequence = this;
            transforms.Add(transform);
            endTime = Math.Max(endTime, transform.EndTime);
            origin.AddTransform(transform);
            return this;
        }

        /// <summary>Runs the generator with new transforms starting at this sequence's current time, and takes its transforms in.</summary>
        public TransformSequence<T> Append(Func<T, TransformSequence<T>> generator)
        {
            TransformSequence<T> child;
            using (origin.BeginAbsoluteSequence(currentTime, false))
                child = generator(origin);

            if (child != null && child != this)
            {
                foreach (var t in child.transforms)
                {
                    t.Sequence = this;
                    transforms.Add(t);
                    endTime = Math.Max(endTime, t.EndTime);
                }

                // transforms the child already finished (applied at once) count as finished here too
                if (child.transforms.All(t => t.Completed))
                    checkCompletion();
            }

            return this;
        }

        /// <summary>Following transforms start when everything so far has ended.</summary>
        public TransformSequence<T> Then(double delay = 0)
        {
            currentTime = endTime + delay;
            return this;
        }

        /// <summary>Following transforms start delay milliseconds after the current point.</summary>
        public TransformSequence<T> Delay(double delay)
        {
            currentTime += delay;
            endTime = Math.Max(endTime, currentTime);
            return this;
        }

        /// <summary>Repeats the sequence for ever, with a pause between runs.</summary>
        public TransformSequence<T> Loop(double pause = 0) => Loop(pause, -1);

        /// <summary>Repeats the sequence numIters times in all, with a pause between runs.</summary>
        public TransformSequence<T> Loop(double pause, int numIters)
        {
            double period = endTime - startTime + pause;
            if (period <= 0 || numIters == 0)
                return this;

            looping = numIters < 0;

            foreach (var t in transforms)
            {
                t.LoopDelay = period;
                t.LoopsRemaining = numIters < 0 ? -1 : numIters - 1;

                // transforms that already ended (instant ones applied when added) come back for the next run
                if (t.Completed && t.IsLooping)
                {
                    t.Completed = false;
                    t.HasStartValue = false;
                    t.StartTime += period;
                    t.EndTime += period;
                    if (t.LoopsRemaining > 0)
                        t.LoopsRemaining--;
                    origin.AddTransform(t);
                }
            }

            if (numIters > 0)
                endTime = startTime + period * numIters - pause;

            return this;
        }

        /// <summary>Runs the action once every transform of the sequence has ended (at once if they already have).</summary>
        public TransformSequence<T> OnComplete(Action<T> action)
        {
            onComplete += action;
            checkCompletion();
            return this;
        }

        /// <summary>Ends the drawable's lifetime when the sequence ends (and, when asked, starts it when the sequence starts).</summary>
        public TransformSequence<T> Expire(bool calculateLifetimeStart = false)
        {
            if (calculateLifetimeStart)
                origin.LifetimeStart = startTime;

            origin.LifetimeEnd = looping ? double.MaxValue : endTime;
            return this;
        }

        /// <summary>Runs the action at the sequence's current point in time.</summary>
        public TransformSequence<T> Schedule(Action action) => Add(new ActionTransform(action), 0, Easing.None);

        void ITransformSequence.TransformCompleted(Transform transform) => checkCompletion();

        void ITransformSequence.TransformAborted(Transform transform) => aborted = true;

        private void checkCompletion()
        {
            if (completed || aborted || onComplete == null)
                return;

            if (transforms.Any(t => !t.Completed))
                return;

            completed = true;
            onComplete(origin);
        }
    }
}
