// A stand-in for osu!framework: text looked up by key in the current language, else its fallback, formatted with its arguments.
using System;
using System.Globalization;
using System.Linq;

namespace osu.Framework.Localisation
{
    public class TranslatableString : ILocalisableStringData, IEquatable<TranslatableString>
    {
        public readonly string Key;

        public readonly string Fallback;

        public readonly object[] Args;

        public TranslatableString(string key, string fallback, params object[] args)
        {
            Key = key;
            Fallback = fallback;
            Args = args ?? Array.Empty<object>();
        }

        string ILocalisableStringData.GetLocalised(ILocalisationStore store)
        {
            string text = store?.Get(Key) ?? Fallback;

            if (Args.Length == 0)
                return text;

            return LocalisableFormattableString.Format(store, text, Args);
        }

        public override string ToString() => new LocalisableString(this).ToString();

        public bool Equals(TranslatableString other)
            => other != null && Key == other.Key && Fallback == other.Fallback && Args.SequenceEqual(other.Args);

        public override bool Equals(object obj) => obj is TranslatableString other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Key, Fallback, Args.Length);
    }
}
