// A stand-in for osu!framework: text that flows and wraps (a SpriteText per word in a Full fill flow; line breaks start new rows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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

        /// <summary>Adds text at the end: one SpriteText per word (with its following spaces); a "\n" starts a new line.</summary>
        public IEnumerable<SpriteText> AddText(LocalisableString text, Action<SpriteText> creationParameters = null)
        {
            var parts = new List<SpriteText>();
            string[] lines = text.ToString().Replace("\r\n", "\n").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    NewLine();

                foreach (string word in Regex.Split(lines[i], @"(?<=\s)(?=\S)").Where(w => w.Length > 0))
                {
                    var part = CreateSpriteText();
                    part.Text = word;
                    parts.Add(addPart(part, creationParameters));
                }
            }

            return parts;
        }

        /// <summary>Adds the given text drawable as one part of the flow.</summary>
        public TSpriteText AddText<TSpriteText>(TSpriteText text, Action<TSpriteText> creationParameters = null)
            where TSpriteText : SpriteText
            => addPart(text, creationParameters);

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

            var lineHeight = CreateSpriteText();
            defaultCreationParameters?.Invoke(lineHeight);
            addLineBreak(lineHeight.Font.Size * paragraph_spacing);
        }

        /// <summary>Adds any drawable as one part of the flow (inline with the text).</summary>
        internal void AddPart(Drawable part)
        {
            part.Anchor = textAnchor;
            part.Origin = textAnchor;
            Add(part);
        }

        protected virtual SpriteText CreateSpriteText() => new SpriteText();

        private TSpriteText addPart<TSpriteText>(TSpriteText part, Action<TSpriteText> creationParameters)
            where TSpriteText : SpriteText
        {
            defaultCreationParameters?.Invoke(part);
            creationParameters?.Invoke(part);
            AddPart(part);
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
