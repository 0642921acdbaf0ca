// A stand-in for osu!framework: the input side of a drawable (its handlers, focus, hover and hit-testing).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Input.States;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Graphics
{
    public partial class Drawable
    {
        protected virtual bool OnMouseMove(MouseMoveEvent e) => false;

        protected virtual bool OnHover(HoverEvent e) => false;

        protected virtual void OnHoverLost(HoverLostEvent e)
        {
        }

        protected virtual bool OnMouseDown(MouseDownEvent e) => false;

        protected virtual void OnMouseUp(MouseUpEvent e)
        {
        }

        protected virtual bool OnClick(ClickEvent e) => false;

        protected virtual bool OnDoubleClick(DoubleClickEvent e) => false;

        protected virtual bool OnDragStart(DragStartEvent e) => false;

        protected virtual void OnDrag(DragEvent e)
        {
        }

        protected virtual void OnDragEnd(DragEndEvent e)
        {
        }

        protected virtual bool OnScroll(ScrollEvent e) => false;

        protected virtual bool OnKeyDown(KeyDownEvent e) => false;

        protected virtual void OnKeyUp(KeyUpEvent e)
        {
        }

        protected virtual void OnFocus(FocusEvent e)
        {
        }

        protected virtual void OnFocusLost(FocusLostEvent e)
        {
        }

        protected virtual bool OnTouchDown(TouchDownEvent e) => false;

        protected virtual void OnTouchUp(TouchUpEvent e)
        {
        }

        protected virtual bool OnJoystickPress(JoystickPressEvent e) => false;

        /// <summary>Hands an event to the matching On… handler; true when the drawable handled it.</summary>
        protected virtual bool Handle(UIEvent e)
        {
            switch (e)
            {
                case MouseMoveEvent mouseMove:
                    return OnMouseMove(mouseMove);

                case HoverEvent hover:
                    return OnHover(hover);

                case HoverLostEvent hoverLost:
                    OnHoverLost(hoverLost);
                    return false;

                case MouseDownEvent mouseDown:
                    return OnMouseDown(mouseDown);

                case MouseUpEvent mouseUp:
                    OnMouseUp(mouseUp);
                    return false;

                case ClickEvent click:
                    return OnClick(click);

                case DoubleClickEvent doubleClick:
                    return OnDoubleClick(doubleClick);

                case DragStartEvent dragStart:
                    return OnDragStart(dragStart);

                case DragEvent drag:
                    OnDrag(drag);
                    return false;

                case DragEndEvent dragEnd:
                    OnDragEnd(dragEnd);
                    return false;

                case ScrollEvent scroll:
                    return OnScroll(scroll);

                case KeyDownEvent keyDown:
                    return OnKeyDown(keyDown);

                case KeyUpEvent keyUp:
                    OnKeyUp(keyUp);
                    return false;

                case FocusEvent focus:
                    OnFocus(focus);
                    return false;

                case FocusLostEvent focusLost:
                    OnFocusLost(focusLost);
                    return false;

                case TouchDownEvent touchDown:
                    return OnTouchDown(touchDown);

                case TouchUpEvent touchUp:
                    OnTouchUp(touchUp);
                    return false;

                case JoystickPressEvent joystickPress:
                    return OnJoystickPress(joystickPress);

                case IKeyBindingEventDispatch keyBinding:
                    return keyBinding.DispatchTo(this);

                default:
                    return false;
            }
        }

        /// <summary>Hands an event to this drawable as if the input manager had routed it here.</summary>
        public bool TriggerEvent(UIEvent e)
        {
            e.Target = this;
            return Handle(e);
        }

        /// <summary>Clicks this drawable with the left button, wherever the mouse is.</summary>
        public bool TriggerClick() => TriggerEvent(new ClickEvent(GetContainingInputManager()?.CurrentState ?? new InputState(), MouseButton.Left));

        public virtual bool AcceptsFocus => false;

        public bool HasFocus { get; internal set; }

        public bool IsHovered { get; internal set; }

        public bool IsDragged { get; internal set; }

        /// <summary>Whether the mouse is routed to this drawable; by default, when its class overrides a mouse handler.</summary>
        public virtual bool HandlePositionalInput => handlesPositionalInput.GetOrAdd(GetType(), type => overridesAny(type, positional_handlers));

        /// <summary>Whether keys are routed to this drawable; by default, when its class overrides a key handler or handles key bindings.</summary>
        public virtual bool HandleNonPositionalInput => handlesNonPositionalInput.GetOrAdd(GetType(), type =>
            overridesAny(type, non_positional_handlers)
            || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IKeyBindingHandler<>)));

        /// <summary>Whether the mouse at this screen-space point is over this drawable.</summary>
        public virtual bool ReceivePositionalInputAt(Vector2 screenSpacePos) => Contains(screenSpacePos);

        /// <summary>Whether the input manager looks for mouse handlers in this drawable and below it.</summary>
        public virtual bool PropagatePositionalInputSubTree => IsPresent;

        /// <summary>Whether the input manager looks for key handlers in this drawable and below it.</summary>
        internal virtual bool PropagateNonPositionalInputSubTree => IsPresent;

        /// <summary>Whether the class overrides a click or mouse-press handler (the window clicks such a drawable for a label inside it).</summary>
        internal bool HandlesClick => handlesClick.GetOrAdd(GetType(), type => overridesAny(type, click_handlers));

        public InputManager GetContainingInputManager()
        {
            for (Drawable d = Parent; d != null; d = d.Parent)
            {
                if (d is InputManager inputManager)
                    return inputManager;
            }

            return null;
        }

        public IFocusManager GetContainingFocusManager() => GetContainingInputManager();

        private static readonly string[] positional_handlers =
        {
            nameof(OnMouseMove), nameof(OnHover), nameof(OnHoverLost), nameof(OnMouseDown), nameof(OnMouseUp), nameof(OnClick), nameof(OnDoubleClick),
            nameof(OnDragStart), nameof(OnDrag), nameof(OnDragEnd), nameof(OnScroll), nameof(OnTouchDown), nameof(OnTouchUp), nameof(Handle)
        };

        private static readonly string[] click_handlers = { nameof(OnClick), nameof(OnMouseDown) };

        private static readonly string[] non_positional_handlers = { nameof(OnKeyDown), nameof(OnKeyUp), nameof(OnJoystickPress), nameof(Handle) };

        private static readonly ConcurrentDictionary<Type, bool> handlesPositionalInput = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, bool> handlesNonPositionalInput = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, bool> handlesClick = new ConcurrentDictionary<Type, bool>();

        private static bool overridesAny(Type type, string[] names) =>
            type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(m => names.Contains(m.Name) && m.GetBaseDefinition().DeclaringType == typeof(Drawable) && m.DeclaringType != typeof(Drawable));
    }

    /// <summary>A drawable that shows text; the headless window reads it to print and find what is on screen.</summary>
    internal interface IHasDisplayedText
    {
        string DisplayedText { get; }
    }
}
