// A stand-in for osu!framework: an editable line of text (typing, caret, selection, deletion, commit); each character is a drawable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;

namespace osu.Framework.Graphics.UserInterface
{
    public abstract partial class TextBox : Container, IHasDisplayedText, ITextInputTarget, IKeyBindingHandler<PlatformAction>
    {
        public delegate void OnCommitHandler(TextBox sender, bool newText);

        /// <summary>Raised on Enter (and on losing focus with CommitOnFocusLost); newText says whether the text changed since the last commit.</summary>
        public event OnCommitHandler OnCommit;

        protected virtual float LeftRightPadding => 5;

        protected virtual float CaretWidth => 2;

        protected virtual Color4 SelectionColour => new Color4(0.3f, 0.5f, 1, 1);

        public bool CommitOnFocusLost { get; set; }

        /// <summary>Whether the user can not change the text (it can still be set from code).</summary>
        public bool ReadOnly { get; set; }

        /// <summary>The most characters the user can type (no limit when null).</summary>
        public int? LengthLimit { get; set; }

        private readonly Bindable<string> current = new Bindable<string>(string.Empty);

        /// <summary>The text, as a bindable; the user can not edit it while it is disabled.</summary>
        public Bindable<string> Current => current;

        /// <summary>Holds the character drawables, the placeholder and the caret; it spans the box's height.</summary>
        protected Container TextContainer { get; }

        /// <summary>The font size the characters fit: the text container's height.</summary>
        public float CalculatedTextSize => TextContainer.DrawHeight;

        private readonly SpriteText placeholder;
        private readonly Caret caret;
        private readonly List<Drawable> characters = new List<Drawable>();

        // the selection runs from selectionStart (where it was started) to selectionEnd (the caret); equal when nothing is selected
        private int selectionStart;
        private int selectionEnd;

        private int selectionLeft => Math.Min(selectionStart, selectionEnd);
        private int selectionLength => Math.Abs(selectionEnd - selectionStart);

        private string lastCommitText = string.Empty;
        private bool committedBeforeFocusLoss;
        private bool changingText;

        protected TextBox()
        {
            Masking = true;

            Add(TextContainer = new Container
            {
                RelativeSizeAxes = Axes.Y,
                AutoSizeAxes = Axes.X,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                X = LeftRightPadding,
                Children = new Drawable[]
                {
                    placeholder = CreatePlaceholder(),
                    caret = CreateCaret(),
                },
            });

            placeholder.Anchor = placeholder.Origin = Anchor.CentreLeft;
            caret.Depth = -1;
            caret.Alpha = 0;

            current.ValueChanged += e =>
            {
                if (!changingText)
                    resetText(e.NewValue);
            };
        }

        public string Text
        {
            get => current.Value;
            set
            {
                value ??= string.Empty;
                if (value == current.Value)
                    return;

                lastCommitText = value;
                current.Value = value;
            }
        }

        private LocalisableString placeholderText;

        /// <summary>The text shown while the box is empty.</summary>
        public LocalisableString PlaceholderText
        {
            get => placeholderText;
            set
            {
                placeholderText = value;
                placeholder.Text = value;
            }
        }

        protected virtual SpriteText CreatePlaceholder() => new SpriteText();

        protected abstract Caret CreateCaret();

        /// <summary>The drawable that shows one character.</summary>
        protected virtual Drawable GetDrawableCharacter(char c) => new SpriteText { Text = c.ToString(), Font = new FontUsage(size: CalculatedTextSize) };

        /// <summary>Called after the user added text (typing).</summary>
        protected virtual void OnUserTextAdded(string added)
        {
        }

        /// <summary>Called after the user removed text (deleting, or typing over a selection).</summary>
        protected virtual void OnUserTextRemoved(string removed)
        {
        }

        /// <summary>Called after the user moved the caret; selecting says whether a selection is being made.</summary>
        protected virtual void OnCaretMoved(bool selecting)
        {
        }

        #region Editing

        private bool canEdit => !ReadOnly && !current.Disabled;

        /// <summary>The text as set from code or from the bound Current: every character drawable is made anew and the caret goes to the end.</summary>
        private void resetText(string text)
        {
            removeCharacters(0, characters.Count);
            insertCharacters(0, text ?? string.Empty);
            selectionStart = selectionEnd = characters.Count;
        }

        private void insertCharacters(int index, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                Drawable drawable = GetDrawableCharacter(text[i]);
                drawable.Anchor = drawable.Origin = Anchor.CentreLeft;
                characters.Insert(index + i, drawable);
                TextContainer.Add(drawable);
            }
        }

        private void removeCharacters(int index, int count)
        {
            foreach (var drawable in characters.GetRange(index, count))
                TextContainer.Remove(drawable, true);

            characters.RemoveRange(index, count);
        }

        /// <summary>Changes the text by the user's edit: the selection (or count characters at index) is replaced by the inserted text.</summary>
        private void edit(int index, int count, string inserted)
        {
            string text = current.Value;
            string removed = text.Substring(index, count);

            changingText = true;
            try
            {
                current.Value = text.Remove(index, count).Insert(index, inserted);
            }
            finally
            {
                changingText = false;
            }

            removeCharacters(index, count);
            insertCharacters(index, inserted);
            selectionStart = selectionEnd = index + inserted.Length;

            if (removed.Length > 0)
                OnUserTextRemoved(removed);
            if (inserted.Length > 0)
                OnUserTextAdded(inserted);
        }

        void ITextInputTarget.TypeText(string text)
        {
            if (!canEdit || string.IsNullOrEmpty(text))
                return;

            if (LengthLimit != null)
            {
                int room = LengthLimit.Value - (current.Value.Length - selectionLength);
                if (room <= 0)
                    return;

                if (text.Length > room)
                    text = text.Substring(0, room);
            }

            edit(selectionLeft, selectionLength, text);
        }

        private void deleteBackwards()
        {
            if (selectionLength > 0)
                edit(selectionLeft, selectionLength, string.Empty);
            else if (selectionEnd > 0)
                edit(selectionEnd - 1, 1, string.Empty);
        }

        private void deleteForwards()
        {
            if (selectionLength > 0)
                edit(selectionLeft, selectionLength, string.Empty);
            else if (selectionEnd < current.Value.Length)
                edit(selectionEnd, 1, string.Empty);
        }

        /// <summary>Moves the caret to the index; when selecting, the selection's start stays where it was.</summary>
        private void moveCaret(int index, bool selecting)
        {
            selectionEnd = Math.Clamp(index, 0, current.Value.Length);
            if (!selecting)
                selectionStart = selectionEnd;

            OnCaretMoved(selecting);
        }

        private void moveCaretBy(int amount, bool selecting)
        {
            // without Shift, an arrow first collapses a selection to its side
            if (!selecting && selectionLength > 0)
                moveCaret(amount < 0 ? selectionLeft : selectionLeft + selectionLength, false);
            else
                moveCaret(selectionEnd + amount, selecting);
        }

        private void commit()
        {
            bool newText = lastCommitText != current.Value;
            lastCommitText = current.Value;
            OnCommit?.Invoke(this, newText);
        }

        #endregion

        #region Input

        public override bool AcceptsFocus => true;

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            if (!HasFocus)
                return false;

            switch (e.Key)
            {
                case Key.Left:
                    moveCaretBy(-1, e.ShiftPressed);
                    return true;

                case Key.Right:
                    moveCaretBy(1, e.ShiftPressed);
                    return true;

                case Key.Home:
                    moveCaret(0, e.ShiftPressed);
                    return true;

                case Key.End:
                    moveCaret(current.Value.Length, e.ShiftPressed);
                    return true;

                case Key.BackSpace:
                    if (canEdit)
                        deleteBackwards();
                    return true;

                case Key.Delete:
                    if (canEdit)
                        deleteForwards();
                    return true;

                case Key.Enter:
                case Key.KeypadEnter:
                    commit();
                    committedBeforeFocusLoss = true;
                    GetContainingFocusManager()?.ChangeFocus(null);
                    committedBeforeFocusLoss = false;
                    return true;

                case Key.Escape:
                    GetContainingFocusManager()?.ChangeFocus(null);
                    return true;
            }

            // keys that type text are taken here (the text itself comes through TypeText), so they trigger nothing else
            return !e.ControlPressed && !e.AltPressed && typesText(e.Key);
        }

        /// <summary>Select all and delete come as platform actions, which the focused text box takes before the rest of the tree.</summary>
        public virtual bool OnPressed(KeyBindingPressEvent<PlatformAction> e)
        {
            if (!HasFocus)
                return false;

            switch (e.Action)
            {
                case PlatformAction.SelectAll:
                    selectionStart = 0;
                    moveCaret(current.Value.Length, true);
                    return true;

                case PlatformAction.Delete:
                    if (canEdit)
                        deleteForwards();
                    return true;
            }

            return false;
        }

        public virtual void OnReleased(KeyBindingReleaseEvent<PlatformAction> e)
        {
        }

        private static bool typesText(Key key) =>
            key == Key.Space || key == Key.Comma || key == Key.Period
            || (key >= Key.A && key <= Key.Z) || (key >= Key.Number0 && key <= Key.Number9) || (key >= Key.Keypad0 && key <= Key.Keypad9);

        protected override bool OnMouseDown(MouseDownEvent e)
        {
            if (e.Button != MouseButton.Left)
                return false;

            moveCaret(indexAt(e.ScreenSpaceMousePosition), e.ShiftPressed);
            return true;
        }

        protected override bool OnClick(ClickEvent e) => true;

        protected override bool OnDragStart(DragStartEvent e) => e.Button == MouseButton.Left;

        protected override void OnDrag(DragEvent e) => moveCaret(indexAt(e.ScreenSpaceMousePosition), true);

        protected override void OnFocus(FocusEvent e)
        {
            lastCaret = null;
            if (!ReadOnly)
                caret.Show();
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            selectionStart = selectionEnd;
            caret.Hide();

            if (CommitOnFocusLost && !committedBeforeFocusLoss)
                commit();
        }

        /// <summary>The character boundary nearest to the screen-space point.</summary>
        private int indexAt(Vector2 screenSpacePosition)
        {
            float x = TextContainer.ToLocalSpace(screenSpacePosition).X;

            for (int i = 0; i < characters.Count; i++)
            {
                if (x < characterX(i) + characterWidth(i) / 2)
                    return i;
            }

            return characters.Count;
        }

        #endregion

        #region Layout

        private float characterWidth(int index) => characters[index].DrawWidth * Math.Abs(characters[index].Scale.X);

        /// <summary>Where the character at the index starts (the end of the text for the index after the last).</summary>
        private float characterX(int index)
        {
            float x = 0;
            for (int i = 0; i < index; i++)
                x += characterWidth(i);
            return x;
        }

        private (float X, float? SelectionWidth)? lastCaret;

        protected override void Update()
        {
            base.Update();

            float x = 0;
            foreach (var drawable in characters)
            {
                drawable.X = x;
                x += drawable.DrawWidth * Math.Abs(drawable.Scale.X);
            }

            placeholder.Alpha = current.Value.Length == 0 ? 1 : 0;

            float caretX = characterX(Math.Min(selectionEnd, characters.Count));

            // the text slides left when the caret would leave the box
            float room = DrawWidth - LeftRightPadding * 2;
            TextContainer.X = LeftRightPadding - Math.Max(0, caretX - room);

            if (!HasFocus || ReadOnly)
                return;

            (float X, float? SelectionWidth) caretState = selectionLength > 0
                ? (characterX(selectionLeft), characterX(selectionLeft + selectionLength) - characterX(selectionLeft))
                : (caretX, null);

            if (lastCaret != caretState)
            {
                lastCaret = caretState;
                caret.DisplayAt(new Vector2(caretState.X, 0), caretState.SelectionWidth);
            }
        }

        #endregion

        /// <summary>The text as shown: characters drawn as text give their text, any other (a password's bars) a '*'; the placeholder when empty.</summary>
        string IHasDisplayedText.DisplayedText
        {
            get
            {
                if (characters.Count == 0)
                    return placeholderText.Localised();

                var builder = new StringBuilder();
                foreach (var drawable in characters)
                    builder.Append(shownText(drawable) ?? "*");
                return builder.ToString();
            }
        }

        private static string shownText(Drawable drawable)
        {
            switch (drawable)
            {
                case SpriteText spriteText:
                    return spriteText.Text.Localised();

                case CompositeDrawable composite:
                    return composite.InternalChildren.Select(shownText).FirstOrDefault(t => t != null);

                default:
                    return null;
            }
        }

        /// <summary>A container for one shown character, which a text box may use to hold what it draws for it.</summary>
        public partial class FallingDownContainer : Container
        {
        }
    }
}
