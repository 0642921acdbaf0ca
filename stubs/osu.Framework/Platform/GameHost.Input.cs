// A stand-in for osu!framework: the input side of the headless host. Each frame it takes the window's command lines and
// turns them into the input the game would get (one step a frame), or prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Input.Handlers;
using osu.Framework.Input.Handlers.Mouse;
using osu.Framework.Screens;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Platform
{
    public abstract partial class GameHost
    {
        public bool CapsLockEnabled { get; private set; }

        public IEnumerable<InputHandler> AvailableInputHandlers { get; } = new InputHandler[] { new MouseHandler() };

        /// <summary>How long (ms of game time) a <c>key</c> command holds its keys down, as a quick press of a real key.</summary>
        private const double key_press_duration = 50;

        /// <summary>The steps of the command being run, one per frame (a button is held for one frame, a key for <see cref="key_press_duration"/>, then released).</summary>
        private readonly Queue<Action> inputSteps = new Queue<Action>();

        /// <summary>Set by <c>wait MS</c>: no further command runs before the clock reaches it.</summary>
        private double waitUntil = double.MinValue;

        partial void CreateWindow() => Window = new HeadlessWindow();

        partial void ProcessInput()
        {
            // Like a user who waits for the window to show, commands start once the game has completed its load.
            if (!(Window is HeadlessWindow window) || game?.IsLoaded != true)
                return;

            window.StartReading();
            Root.ProcessFrame();

            if (Clock.CurrentTime < waitUntil)
                return;

            if (inputSteps.Count == 0)
            {
                if (window.TryGetLine(out string line))
                    readCommand(window, line);
                else if (window.InputEnded)
                    Exit();
            }

            if (inputSteps.Count > 0)
                inputSteps.Dequeue()();
        }

        private void readCommand(HeadlessWindow window, string line)
        {
            string command = line.Trim();
            if (command.Length == 0)
                return;

            int space = command.IndexOf(' ');
            string name = space < 0 ? command : command.Substring(0, space);
            string argument = space < 0 ? string.Empty : command.Substring(space + 1).Trim();

            switch (name)
            {
                case "key":
                    var keys = parseKeys(argument);
                    if (keys == null)
                        break;

                    inputSteps.Enqueue(() =>
                    {
                        foreach (var key in keys)
                        {
                            if (key == Key.CapsLock)
                                CapsLockEnabled = !CapsLockEnabled;
                            Root.PressKey(key);
                        }

                        waitUntil = Clock.CurrentTime + key_press_duration;
                    });
                    inputSteps.Enqueue(() =>
                    {
                        foreach (var key in keys.AsEnumerable().Reverse())
                            Root.ReleaseKey(key);
                    });
                    return;

                case "type":
                    // The text is everything after "type ", spaces included.
                    string text = line.TrimStart().Substring(Math.Min(line.TrimStart().Length, 5));
                    inputSteps.Enqueue(() => Root.TypeText(text));
                    return;

                case "move":
                    if (!tryParsePosition(argument, out var movePosition))
                        break;

                    inputSteps.Enqueue(() => Root.MoveMouseTo(movePosition));
                    return;

                case "click":
                    // "click X Y right", "click "label" right": the right button.
                    var button = argument.EndsWith(" right", StringComparison.Ordinal) ? MouseButton.Right : MouseButton.Left;
                    if (button == MouseButton.Right)
                        argument = argument.Substring(0, argument.Length - 6).TrimEnd();

                    bool byLabel = argument.Length >= 2 && argument.StartsWith('"') && argument.EndsWith('"');
                    var clickPosition = Vector2.Zero;
                    if (!byLabel && !tryParsePosition(argument, out clickPosition))
                        break;

                    inputSteps.Enqueue(() =>
                    {
                        if (byLabel)
                        {
                            string label = argument.Substring(1, argument.Length - 2);
                            var found = findLabel(label);

                            if (found == null)
                            {
                                window.Output.WriteLine($"nothing on screen shows \"{label}\"");
                                window.Output.Flush();
                                return;
                            }

                            clickPosition = found.Value;
                        }

                        Root.MoveMouseTo(clickPosition);
                        Root.PressButton(button);
                    });
                    inputSteps.Enqueue(() => Root.ReleaseButton(button));
                    return;

                case "scroll":
                    if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float amount))
                        break;

                    inputSteps.Enqueue(() => Root.ScrollBy(new Vector2(0, amount)));
                    return;

                case "drop":
                    if (argument.Length == 0)
                        break;

                    inputSteps.Enqueue(() => window.RaiseDragDrop(argument));
                    return;

                case "wait":
                    if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out double milliseconds))
                        break;

                    inputSteps.Enqueue(() => waitUntil = Clock.CurrentTime + milliseconds);
                    return;

                case "screen":
                    inputSteps.Enqueue(() => printScreen(window.Output));
                    return;

                case "quit":
                    // As the window's close button: the game is asked, and may refuse.
                    inputSteps.Enqueue(() => game.RequestExit());
                    return;
            }

            window.Output.WriteLine($"cannot run: {command}");
            window.Output.Flush();
        }

        /// <summary>Reads "Enter", "Control+R", "Control+Shift+Z": modifiers first, the key last. Null when a name is not a key.</summary>
        private static List<Key> parseKeys(string text)
        {
            var keys = new List<Key>();

            foreach (string part in text.Split('+', StringSplitOptions.TrimEntries))
            {
                switch (part.ToLowerInvariant())
                {
                    case "control":
                    case "ctrl":
                        keys.Add(Key.ControlLeft);
                        continue;

                    case "shift":
                        keys.Add(Key.ShiftLeft);
                        continue;

                    case "alt":
                        keys.Add(Key.AltLeft);
                        continue;

                    case "super":
                    case "win":
                        keys.Add(Key.WinLeft);
                        continue;
                }

                if (part.Length == 1 && char.IsDigit(part[0]))
                    keys.Add(Key.Number0 + (part[0] - '0'));
                else if (part.Length > 0 && !char.IsDigit(part[0]) && Enum.TryParse(part, true, out Key key))
                    keys.Add(key);
                else
                    return null;
            }

            return keys.Count > 0 ? keys : null;
        }

        private static bool tryParsePosition(string text, out Vector2 position)
        {
            string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            position = Vector2.Zero;

            if (parts.Length != 2
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return false;

            position = new Vector2(x, y);
            return true;
        }

        /// <summary>Prints the current screen of every screen stack, then each text visible on screen, back to front.</summary>
        private void printScreen(TextWriter output)
        {
            var stacks = new List<ScreenStack>();
            findStacks(Root, stacks);

            if (stacks.Count == 0)
                output.WriteLine("screen: (none)");

            foreach (var stack in stacks)
                output.WriteLine($"screen: {stack.CurrentScreen?.GetType().Name ?? "(none)"}");

            foreach (var text in visibleTexts())
                output.WriteLine($"text: {text.Text}");

            output.Flush();
        }

        private static void findStacks(Drawable drawable, List<ScreenStack> stacks)
        {
            if (drawable is ScreenStack stack)
                stacks.Add(stack);

            if (drawable is CompositeDrawable composite)
            {
                foreach (var child in composite.InternalChildren)
                    findStacks(child, stacks);
            }
        }

        /// <summary>Where to click for the front-most text equal to the label: the visible middle of the text, when that lies on the nearest
        /// drawable (itself or above it) that handles clicks, else the centre of that drawable. Null when no visible text matches.</summary>
        private Vector2? findLabel(string label)
        {
            var found = visibleTexts().LastOrDefault(t => t.Text == label.Trim());
            if (found.Drawable == null)
                return null;

            var position = found.Area.Centre;

            for (var drawable = found.Drawable; drawable != null; drawable = drawable.Parent)
            {
                if (!drawable.HandlesClick)
                    continue;

                if (!drawable.ReceivePositionalInputAt(position))
                    position = drawable.ScreenSpaceDrawQuad.Centre;
                break;
            }

            return position;
        }

        /// <summary>The texts shown on screen, back to front: present drawables (in the current screen only) inside the window and their masks.</summary>
        private List<(Drawable Drawable, string Text, RectangleF Area)> visibleTexts()
        {
            var texts = new List<(Drawable, string, RectangleF)>();
            addVisibleTexts(Root, Root.ScreenSpaceDrawQuad.AABBFloat, texts);
            return texts;
        }

        private static void addVisibleTexts(Drawable drawable, RectangleF clip, List<(Drawable, string, RectangleF)> texts)
        {
            if (!drawable.IsLoaded || !drawable.IsPresent || drawable.Alpha <= 0)
                return;
            if (drawable is Screen screen && !screen.IsCurrentScreen())
                return;

            var bounds = drawable.ScreenSpaceDrawQuad.AABBFloat;

            if (drawable is IHasDisplayedText hasText)
            {
                string text = hasText.DisplayedText?.Replace("\r\n", " ").Replace('\n', ' ').Trim();
                var area = intersect(bounds, clip);
                if (!string.IsNullOrEmpty(text) && area.Width >= 0 && area.Height >= 0)
                    texts.Add((drawable, text, area));
                return;
            }

            if (drawable is CompositeDrawable composite)
            {
                if (composite.Masking)
                    clip = intersect(clip, bounds);

                foreach (var child in composite.InternalChildren)
                    addVisibleTexts(child, clip, texts);
            }
        }

        /// <summary>The overlap of two rectangles; negative width or height when they do not meet.</summary>
        private static RectangleF intersect(RectangleF a, RectangleF b)
        {
            float left = Math.Max(a.Left, b.Left);
            float top = Math.Max(a.Top, b.Top);
            return new RectangleF(left, top, Math.Min(a.Right, b.Right) - left, Math.Min(a.Bottom, b.Bottom) - top);
        }
    }
}
