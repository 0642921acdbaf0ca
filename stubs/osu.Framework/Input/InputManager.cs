// A stand-in for osu!framework: routes the input to the drawables below it (mouse by position, keys to the focus then the tree) and keeps focus and hover.
using System;
using System.Collections.Generic;
using System.Linq;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;
using osu.Framework.Input.States;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Input
{
    /// <summary>
    /// Unlike this stub, osu!framework's InputManager is abstract and takes its input state from
    /// input handlers each frame, not from direct calls on itself.
    /// </summary>
    public class InputManager : Container, IFocusManager
    {
        /// <summary>How far (in screen space) the mouse moves with a button held before a drag starts.</summary>
        private const float drag_start_distance = 10;

        /// <summary>Two clicks this close in time (ms) and place are a double click.</summary>
        private const double double_click_time = 250;

        public InputState CurrentState { get; } = new InputState();

        public Drawable FocusedDrawable { get; private set; }

        /// <summary>The drawables under the mouse that got the hover, front-most first.</summary>
        public IReadOnlyList<Drawable> HoveredDrawables => hoveredDrawables;

        private readonly List<Drawable> hoveredDrawables = new List<Drawable>();
        private Drawable hoverHandledDrawable;
        private bool mousePositionKnown;

        private readonly Dictionary<MouseButton, ButtonPress> buttonPresses = new Dictionary<MouseButton, ButtonPress>();
        private double? lastClickTime;
        private Vector2 lastClickPosition;

        private readonly Dictionary<Key, Drawable> keyBindingHandlers = new Dictionary<Key, Drawable>();
        private readonly Dictionary<Key, PlatformAction> pressedActions = new Dictionary<Key, PlatformAction>();

        public bool ChangeFocus(Drawable potentialFocusTarget)
        {
            if (potentialFocusTarget == FocusedDrawable)
                return true;
            if (potentialFocusTarget != null && !potentialFocusTarget.AcceptsFocus)
                return false;

            var previous = FocusedDrawable;
            FocusedDrawable = null;

            if (previous != null)
            {
                previous.HasFocus = false;
                previous.TriggerEvent(new FocusLostEvent(CurrentState, potentialFocusTarget));
            }

            FocusedDrawable = potentialFocusTarget;

            if (potentialFocusTarget != null)
            {
                potentialFocusTarget.HasFocus = true;
                potentialFocusTarget.TriggerEvent(new FocusEvent(CurrentState, previous));
            }

            return true;
        }

        /// <summary>Once a frame: drops the focus of a drawable that left the tree or is no longer shown, and hovers what is under the mouse now.</summary>
        internal void ProcessFrame()
        {
            if (FocusedDrawable != null && !isShownInTree(FocusedDrawable))
                ChangeFocus(null);

            if (mousePositionKnown)
                updateHover(buildPositionalQueue(CurrentState.Mouse.Position));
        }

        /// <summary>
        /// MoveMouseTo, PressButton, ReleaseButton, ScrollBy, PressKey and ReleaseKey are members
        /// of this class here, while in osu!framework such calls belong to ManualInputManager, the
        /// input manager that tests drive by hand.
        /// </summary>
        public void MoveMouseTo(Vector2 screenSpacePosition)
        {
            var lastPosition = CurrentState.Mouse.Position;
            CurrentState.Mouse.Position = screenSpacePosition;
            mousePositionKnown = true;

            var queue = buildPositionalQueue(screenSpacePosition);
            updateHover(queue);
            dispatch(queue, new MouseMoveEvent(CurrentState, lastPosition));

            foreach (var (button, press) in buttonPresses.ToArray())
            {
                if (press.Dragged != null)
                {
                    press.Dragged.TriggerEvent(new DragEvent(CurrentState, button, press.DownPosition, lastPosition));
                    continue;
                }

                if (press.DragAttempted || distance(screenSpacePosition, press.DownPosition) < drag_start_distance)
                    continue;

                press.DragAttempted = true;
                press.Dragged = dispatch(press.Queue.Where(isInTree), new DragStartEvent(CurrentState, button, press.DownPosition));
                if (press.Dragged != null)
                    press.Dragged.IsDragged = true;
            }
        }

        public void PressButton(MouseButton button)
        {
            if (CurrentState.Mouse.IsPressed(button))
                return;

            CurrentState.Mouse.Buttons.SetPressed(button, true);

            var position = CurrentState.Mouse.Position;
            var queue = buildPositionalQueue(position);
            var handler = dispatch(queue, new MouseDownEvent(CurrentState, button));
            buttonPresses[button] = new ButtonPress(queue, position);

            if (handler != null && handler.AcceptsFocus)
                ChangeFocus(handler);
            else if (FocusedDrawable != null && !FocusedDrawable.ReceivePositionalInputAt(position) && !queue.Any(isWithinFocused))
                ChangeFocus(null);
        }

        public void ReleaseButton(MouseButton button)
        {
            if (!buttonPresses.Remove(button, out var press))
                return;

            CurrentState.Mouse.Buttons.SetPressed(button, false);

            var position = CurrentState.Mouse.Position;
            dispatch(press.Queue.Where(isInTree), new MouseUpEvent(CurrentState, button, press.DownPosition));

            if (press.Dragged != null)
            {
                press.Dragged.IsDragged = false;
                press.Dragged.TriggerEvent(new DragEndEvent(CurrentState, button, press.DownPosition));
                return;
            }

            if (button != MouseButton.Left)
                return;

            var clickQueue = press.Queue.Where(d => isInTree(d) && d.IsPresent && d.ReceivePositionalInputAt(position)).ToList();
            var handler = dispatch(clickQueue, new ClickEvent(CurrentState, button, press.DownPosition));

            if (handler != null && handler.AcceptsFocus)
                ChangeFocus(handler);

            if (lastClickTime != null && Time.Current - lastClickTime <= double_click_time && distance(position, lastClickPosition) < drag_start_distance)
            {
                lastClickTime = null;
                dispatch(clickQueue.Where(isInTree), new DoubleClickEvent(CurrentState, button, press.DownPosition));
            }
            else
            {
                lastClickTime = Time.Current;
                lastClickPosition = position;
            }
        }

        public void ScrollBy(Vector2 scrollDelta) => dispatch(buildPositionalQueue(CurrentState.Mouse.Position), new ScrollEvent(CurrentState, scrollDelta));

        /// <summary>
        /// A held key raises KeyDown only once here, whereas osu!framework keeps raising repeated
        /// KeyDown events while a key stays held.
        /// </summary>
        public void PressKey(Key key)
        {
            if (CurrentState.Keyboard.Keys.IsPressed(key))
                return;

            CurrentState.Keyboard.Keys.SetPressed(key, true);

            // Platform actions go first; the key goes down as a key only when no drawable took its action.
            var queue = buildNonPositionalQueue();
            var action = platformActionFor(key, CurrentState.Keyboard);
            var handler = action == null ? null : dispatch(queue, new KeyBindingPressEvent<PlatformAction>(CurrentState, action.Value));

            if (handler == null)
            {
                dispatch(queue, new KeyDownEvent(CurrentState, key));
                return;
            }

            pressedActions[key] = action.Value;
            keyBindingHandlers[key] = handler;
        }

        public void ReleaseKey(Key key)
        {
            if (!CurrentState.Keyboard.Keys.IsPressed(key))
                return;

            CurrentState.Keyboard.Keys.SetPressed(key, false);
            dispatch(buildNonPositionalQueue(), new KeyUpEvent(CurrentState, key));

            if (pressedActions.Remove(key, out var action) && keyBindingHandlers.Remove(key, out var handler))
                handler.TriggerEvent(new KeyBindingReleaseEvent<PlatformAction>(CurrentState, action));
        }

        /// <summary>Types text into the focused drawable, if it takes text (a text box); otherwise the text goes nowhere.</summary>
        public void TypeText(string text)
        {
            // osu!framework's InputManager has no such method; its text boxes take typed text from
            // the host's text input source instead.
            foreach (char c in text)
                (FocusedDrawable as ITextInputTarget)?.TypeText(c.ToString());
        }

        /// <summary>Hands the event to each drawable in turn until one handles it; returns that one.</summary>
        private static Drawable dispatch(IEnumerable<Drawable> queue, UIEvent e)
        {
            foreach (var drawable in queue.ToList())
            {
                if (drawable.TriggerEvent(e))
                    return drawable;
            }

            return null;
        }

        private void updateHover(List<Drawable> queue)
        {
            var previous = hoveredDrawables.ToList();
            hoveredDrawables.Clear();

            Drawable handledBy = null;

            foreach (var drawable in queue)
            {
                hoveredDrawables.Add(drawable);

                bool handled;

                if (previous.Contains(drawable))
                    handled = drawable == hoverHandledDrawable;
                else
                {
                    drawable.IsHovered = true;
                    handled = drawable.TriggerEvent(new HoverEvent(CurrentState));
                }

                if (handled)
                {
                    handledBy = drawable;
                    break;
                }
            }

            hoverHandledDrawable = handledBy;

            foreach (var drawable in previous.Where(d => !hoveredDrawables.Contains(d)))
            {
                drawable.IsHovered = false;
                drawable.TriggerEvent(new HoverLostEvent(CurrentState));
            }
        }

        /// <summary>The drawables under the point that take mouse input, front-most first (children before their parent).</summary>
        private List<Drawable> buildPositionalQueue(Vector2 screenSpacePosition)
        {
            var queue = new List<Drawable>();
            addPositional(this, screenSpacePosition, queue);
            return queue;
        }

        private static void addPositional(Drawable drawable, Vector2 screenSpacePosition, List<Drawable> queue)
        {
            if (!drawable.IsLoaded || !drawable.PropagatePositionalInputSubTree)
                return;

            if (drawable is CompositeDrawable composite && (!composite.Masking || composite.Contains(screenSpacePosition)))
            {
                var children = composite.InternalChildren;
                for (int i = children.Count - 1; i >= 0; i--)
                    addPositional(children[i], screenSpacePosition, queue);
            }

            if (drawable.HandlePositionalInput && drawable.ReceivePositionalInputAt(screenSpacePosition))
                queue.Add(drawable);
        }

        /// <summary>The drawables that take keys: the focused one first, then the tree front-most first (children before their parent).</summary>
        private List<Drawable> buildNonPositionalQueue()
        {
            var queue = new List<Drawable>();
            addNonPositional(this, queue);

            if (FocusedDrawable != null)
            {
                queue.Remove(FocusedDrawable);
                queue.Insert(0, FocusedDrawable);
            }

            return queue;
        }

        private static void addNonPositional(Drawable drawable, List<Drawable> queue)
        {
            if (!drawable.IsLoaded || !drawable.PropagateNonPositionalInputSubTree)
                return;

            if (drawable is CompositeDrawable composite)
            {
                var children = composite.InternalChildren;
                for (int i = children.Count - 1; i >= 0; i--)
                    addNonPositional(children[i], queue);
            }

            if (drawable.HandleNonPositionalInput)
                queue.Add(drawable);
        }

        /// <summary>
        /// Control serves on every platform here, while osu!framework binds these actions to the
        /// Command (Super) key on macOS and binds many more of them, such as cursor movement and
        /// word deletion.
        /// </summary>
        private static PlatformAction? platformActionFor(Key key, States.KeyboardState keyboard)
        {
            if (keyboard.AltPressed)
                return null;
            if (!keyboard.ControlPressed)
                return key == Key.Delete ? PlatformAction.Delete : null;

            switch (key)
            {
                case Key.X:
                    return PlatformAction.Cut;

                case Key.C:
                    return PlatformAction.Copy;

                case Key.V:
                    return PlatformAction.Paste;

                case Key.A:
                    return PlatformAction.SelectAll;

                case Key.Z:
                    return keyboard.ShiftPressed ? PlatformAction.Redo : PlatformAction.Undo;

                case Key.Y:
                    return PlatformAction.Redo;

                case Key.S:
                    return PlatformAction.Save;

                case Key.W:
                    return PlatformAction.DocumentClose;

                default:
                    return null;
            }
        }

        private bool isInTree(Drawable drawable)
        {
            for (var d = drawable; d != null; d = d.Parent)
            {
                if (d == this)
                    return true;
            }

            return false;
        }

        /// <summary>In the tree, and present itself with every parent.</summary>
        private bool isShownInTree(Drawable drawable)
        {
            for (var d = drawable; d != null; d = d.Parent)
            {
                if (d == this)
                    return true;
                if (!d.IsPresent)
                    return false;
            }

            return false;
        }

        private bool isWithinFocused(Drawable drawable)
        {
            for (var d = drawable; d != null; d = d.Parent)
            {
                if (d == FocusedDrawable)
                    return true;
            }

            return false;
        }

        private static float distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        private class ButtonPress
        {
            /// <summary>The drawables that were under the mouse when the button went down.</summary>
            public readonly List<Drawable> Queue;

            public readonly Vector2 DownPosition;

            public bool DragAttempted;

            public Drawable Dragged;

            public ButtonPress(List<Drawable> queue, Vector2 downPosition)
            {
                Queue = queue;
                DownPosition = downPosition;
            }
        }
    }
}
