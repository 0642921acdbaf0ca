// A stand-in for osu!framework: a full-size drawable that lives on a screen stack and hears when it enters, leaves, is covered or comes back.
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;

namespace osu.Framework.Screens
{
    public class Screen : CompositeDrawable, IScreen
    {
        /// <summary>The stack this screen was pushed on; null before the push.</summary>
        internal ScreenStack Stack { get; set; }

        public Screen()
        {
            RelativeSizeAxes = Axes.Both;
            Anchor = Anchor.Centre;
            Origin = Anchor.Centre;
        }

        /// <summary>Only the current screen gets input; a covered or exited one does not.</summary>
        public override bool PropagatePositionalInputSubTree => base.PropagatePositionalInputSubTree && Stack?.CurrentScreen == this;

        internal override bool PropagateNonPositionalInputSubTree => base.PropagateNonPositionalInputSubTree && Stack?.CurrentScreen == this;

        /// <summary>This screen became current by being pushed; e.Last is the screen it covers.</summary>
        public virtual void OnEntering(ScreenTransitionEvent e)
        {
        }

        /// <summary>This screen is asked to leave; returning true blocks the exit and the screen stays.</summary>
        public virtual bool OnExiting(ScreenExitEvent e) => false;

        /// <summary>This screen is current again because e.Last exited.</summary>
        public virtual void OnResuming(ScreenTransitionEvent e)
        {
        }

        /// <summary>This screen is covered by e.Next being pushed.</summary>
        public virtual void OnSuspending(ScreenTransitionEvent e)
        {
        }
    }
}
