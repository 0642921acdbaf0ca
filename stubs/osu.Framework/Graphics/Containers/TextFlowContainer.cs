// A stand-in for osu!framework: text that flows and wraps (a SpriteText per word in a Full fill flow; line breaks start new rows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;

namespace osu.Framework.Graphics.Containers
{
    public partial class TextFlowContainer : FillFlowContainer, IHasDisplayedText
    {
        private readonly Action<SpriteText> defaultCreationParameters;

        public TextFlowContainer(Action<SpriteText> defaultCreationParameters = null)
        {
            this.defaultCreationParameters = defaultCreationParameters;
        }

        /// <summary>The space before a paragraph, as a fraction of the line height.</summary>
        private const float paragraph_spacing = 0.5f;

        private Anchor textAnchor = Anchor.TopLeft;

        /// <summary>What was added, in order: a text in the current language (made again when the language changes) or drawables kept as they are.</summary>
        private readonly List<(LocalisableString? Text, Action<SpriteText> CreationParameters, List<Drawable> Drawables)> parts = new List<(LocalisableString?, Action<SpriteText>, List<Drawable>)>();

        private IBindable<LocalisationParameters> localisation;

        /// <summary>Where the lines sit in the flow (left, centred or right; top, middle or bottom).</summary>
        public Anchor TextAnchor
        {
            get => textAnchor;
            set
            {
                textAnchor = value;

                foreach (var child in Children)
                {
                    child.Anchor = value;
                    child.Origin = value;
                }
            }
        }

        /// <summary>Replaces the whole text.</summary>
        public LocalisableString Text
        {
            set
            {
                Clear();
                AddText(value);
            }
        }

        /// <summary>Adds text at the end: one SpriteText per word (with its following spaces); a "\n" starts a new line.
        /// Text in the current language is made again when the language changes.</summary>
        public IEnumerable<SpriteText> AddText(LocalisableString text, Action<SpriteText> creationParameters = null)
        {
            var drawables = new List<Drawable>();
            parts.Add((text.Data is ILocalisableStringData ? text : (LocalisableString?)null, creationParameters, drawables));
            return addWords(text, creationParameters, drawables);
        }

        private List<SpriteText> addWords(LocalisableString text, Action<SpriteText> creationParameters, List<Drawable> drawables)
        {
            var words = new List<SpriteText>();
            string[] lines = text.Localised().Replace("\r\n", "\n").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    drawables.Add(addToFlow(new LineBreak()));

                foreach (string word in Regex.Split(lines[i], @"(?<=\s)(?=\S)").Where(w => w.Length > 0))
                {
                    var part = CreateSpriteText();
                    part.Text = word;
                    words.Add(part);
                    drawables.Add(addToFlow(withParameters(part, creationParameters)));
                }
            }

            return words;
        }

        /// <summary>Adds the given text drawable as one part of the flow.</summary>
        public TSpriteText AddText<TSpriteText>(TSpriteText text, Action<TSpriteText> creationParameters = null)
            where TSpriteText : SpriteText
        {
            AddPart(withParameters(text, creationParameters));
            return text;
        }

        /// <summary>Starts a new paragraph (after the current text), then adds the text.</summary>
        public IEnumerable<SpriteText> AddParagraph(LocalisableString text, Action<SpriteText> creationParameters = null)
        {
            NewParagraph();
            return AddText(text, creationParameters);
        }

        /// <summary>Ends the current line.</summary>
        public void NewLine() => addLineBreak(0);

        /// <summary>Ends the current line and leaves half a line before the next; nothing at the very start.</summary>
        public void NewParagraph()
        {
            if (Children.Count == 0)
                return;

            var sample = CreateSpriteText();
            defaultCreationParameters?.Invoke(sample);
            addLineBreak(sample.Font.Size * paragraph_spacing);
        }

        /// <summary>Adds any drawable as one part of the flow (inline with the text).</summary>
        internal void AddPart(Drawable part) => parts.Add((null, null, new List<Drawable> { addToFlow(part) }));

        private Drawable addToFlow(Drawable part)
        {
            part.Anchor = textAnchor;
            part.Origin = textAnchor;
            Add(part);
            return part;
        }

        public override void Clear(bool disposeChildren)
        {
            parts.Clear();
            base.Clear(disposeChildren);
        }

        protected override void LoadComplete()
        {
            base.LoadComplete();
            localisation = LocalisationManager.Current?.CurrentParameters.GetBoundCopy();
            localisation?.BindValueChanged(_ =>
            {
                if (!IsDisposed)
                    relocalise();
            });
        }

        /// <summary>Makes the texts of the current language again, in place; the other parts stay as they are.</summary>
        private void relocalise()
        {
            foreach (var (text, _, drawables) in parts)
            {
                drawables.RemoveAll(d => d.Parent != this);
                RemoveRange(drawables, text != null);
            }

            foreach (var (text, creationParameters, drawables) in parts)
            {
                if (text == null)
                {
                    drawables.ForEach(d => addToFlow(d));
                    continue;
                }

                drawables.Clear();
                addWords(text.Value, creationParameters, drawables);
            }
        }

        protected virtual SpriteText CreateSpriteText() => new SpriteText();

        private TSpriteText withParameters<TSpriteText>(TSpriteText part, Action<TSpriteText> creationParameters)
            where TSpriteText : SpriteText
        {
            defaultCreationParameters?.Invoke(part);
            creationParameters?.Invoke(part);
            return part;
        }

        private void addLineBreak(float height) => AddPart(new LineBreak { Height = height });

        internal override bool ForceNewRow(Drawable child) => child is LineBreak;

        /// <summary>The text of the parts in order, a line break as "\n".</summary>
        string IHasDisplayedText.DisplayedText
        {
            get
            {
                var builder = new StringBuilder();

                foreach (var part in FlowingChildren)
                {
                    if (part is LineBreak)
                        builder.Append('\n');
                    else if (part is IHasDisplayedText text)
                        builder.Append(text.DisplayedText);
                }

                return builder.ToString();
            }
        }

        /// <summary>A zero-width marker that starts a new row; its height is the space left before that row's text.</summary>
        private partial class LineBreak : Drawable
        {
        }
    }
}
