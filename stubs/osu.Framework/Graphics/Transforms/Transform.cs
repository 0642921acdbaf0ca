// A stand-in for osu!framework: a change of one member of a drawable over a span of time.
using System;
using osu.Framework.Utils;

namespace osu.Framework.Graphics.Transforms
{
    public abstract class Transform
    {
        /// <summary>The member this transform changes; transforms of the same member replace each other.</summary>
        public string TargetMember { get; protected init; }

        public double StartTime { get; internal set; }

        public double EndTime { get; internal set; }

        public Easing Easing { get; internal set; }

        internal bool HasStartValue;

        internal bool Completed;

        /// <summary>The period after which the transform runs again, when it loops.</summary>
        internal double LoopDelay;

        /// <summary>How many more times a looping transform runs; -1 for ever.</summary>
        internal int LoopsRemaining;

        internal bool IsLooping => LoopDelay > 0 && LoopsRemaining != 0;

        internal ITransformSequence Sequence;

        /// <summary>The order the transform was added in, which breaks ties between equal start times.</summary>
        internal long Order;

        internal abstract void ReadIntoStartValue();

        /// <summary>Applies the value for the time (the end value once the time reaches EndTime).</summary>
        internal abstract void Apply(double time);

        internal double Progress(double time) =>
            EndTime <= StartTime ? 1 : Math.Clamp((time - StartTime) / (EndTime - StartTime), 0, 1);
    }

    /// <summary>A transform that reads and writes its value through delegates.</summary>
    internal class PropertyTransform<TValue> : Transform
    {
        private readonly Func<TValue> getter;
        private readonly Action<TValue> setter;
        private readonly Func<TValue, TValue> endFromStart;
        private readonly Func<TValue, TValue, double, TValue> interpolate;

        private TValue startValue;
        private TValue endValue;

        /// <param name="targetMember">The member name, for replacement of transforms of the same member.</param>
        /// <param name="getter">Reads the current value when the transform starts.</param>
        /// <param name="setter">Writes the value.</param>
        /// <param name="endFromStart">Gives the end value from the start value.</param>
        /// <param name="interpolate">Gives the value between start and end for an eased progress (0..1); null for the default interpolation of TValue.</param>
        public PropertyTransform(string targetMember, Func<TValue> getter, Action<TValue> setter, Func<TValue, TValue> endFromStart,
                                 Func<TValue, TValue, double, TValue> interpolate = null)
        {
            TargetMember = targetMember;
            this.getter = getter;
            this.setter = setter;
            this.endFromStart = endFromStart;
            this.interpolate = interpolate ?? ((start, end, t) => Interpolation.ValueAt(start, end, t));
        }

        internal override void ReadIntoStartValue()
        {
            startValue = getter();
            endValue = endFromStart(startValue);
        }

        internal override void Apply(double time)
        {
            if (time >= EndTime)
            {
                setter(endValue);
                return;
            }

            setter(interpolate(startValue, endValue, Interpolation.ApplyEasing(Easing, Progress(time))));
        }
    }

    /// <summary>A transform that runs an action when its time comes.</summary>
    internal class ActionTransform : Transform
    {
        private readonly Action action;

        public ActionTransform(Action action)
        {
            TargetMember = null;
            this.action = action;
        }

        internal override void ReadIntoStartValue()
        {
        }

        internal override void Apply(double time) => action();
    }
}
