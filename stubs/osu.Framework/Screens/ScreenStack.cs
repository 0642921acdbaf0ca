// A stand-in for osu!framework: a stack of screens, the top one current; pushes and exits run the screens' transition handlers.
using System;
using System.Collections.Generic;
using osu.Framework.Graphics.Containers;

namespace osu.Framework.Screens
{
    public delegate void ScreenChangedDelegate(IScreen lastScreen, IScreen newScreen);

    public class ScreenStack : CompositeDrawable
    {
        /// <summary>The screens from the bottom of the stack to the top.</summary>
        private readonly List<Screen> stack = new List<Screen>();

        /// <summary>A screen was pushed: (the screen it covers, the pushed screen).</summary>
        public event ScreenChangedDelegate ScreenPushed;

        /// <summary>A screen exited: (the exited screen, the screen current again).</summary>
        public event ScreenChangedDelegate ScreenExited;

        public IScreen CurrentScreen => stack.Count > 0 ? stack[stack.Count - 1] : null;

        public void Push(IScreen screen) => Push(null, screen);

        internal void Push(IScreen source, IScreen newScreen)
        {
            var next = (Screen)newScreen;

            if (source != null && source != CurrentScreen)
                throw new InvalidOperationException($"{source.GetType().Name} is not the current screen, so it cannot push {next.GetType().Name}.");
            if (next.Stack != null)
                throw new InvalidOperationException($"{next.GetType().Name} has already been pushed.");

            var last = (Screen)CurrentScreen;

            next.Stack = this;
            stack.Add(next);
            last?.OnSuspending(new ScreenTransitionEvent(last, next));
            AddInternal(next);

            // A screen that exited while loading does not enter.
            if (next.Stack == this)
                next.OnEntering(new ScreenTransitionEvent(last, next));
            ScreenPushed?.Invoke(last, next);
        }

        /// <summary>Exits the screen and every screen above it, top first; stops at a screen that blocks its exit.</summary>
        internal void Exit(IScreen screen)
        {
            int index = stack.IndexOf((Screen)screen);
            if (index < 0)
                return;

            // A screen made current again may push a new one while resuming; that one stays.
            while (stack.Contains((Screen)screen) && exitCurrent())
            {
            }
        }

        /// <summary>Exits every screen above the given one, top first; stops at a screen that blocks its exit.</summary>
        internal void MakeCurrent(IScreen screen)
        {
            int index = stack.IndexOf((Screen)screen);
            if (index < 0)
                throw new InvalidOperationException($"{screen.GetType().Name} is not on this stack.");

            while (stack.Count > index + 1 && exitCurrent())
            {
            }
        }

        private bool exitCurrent()
        {
            var exiting = stack[stack.Count - 1];
            var next = stack.Count > 1 ? stack[stack.Count - 2] : null;

            if (exiting.OnExiting(new ScreenExitEvent(exiting, next)) || CurrentScreen != exiting)
                return false;

            stack.RemoveAt(stack.Count - 1);
            exiting.Stack = null;
            // The exited screen stays in the tree until the transforms it started on exiting have finished.
            exiting.Expire();

            ScreenExited?.Invoke(exiting, next);
            next?.OnResuming(new ScreenTransitionEvent(exiting, next));
            return true;
        }
    }
}
