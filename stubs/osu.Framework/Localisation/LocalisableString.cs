// A stand-in for osu!framework: text shown to the user, either plain or made in the current language.
using System;

namespace osu.Framework.Localisation
{
    public readonly struct LocalisableString : IEquatable<LocalisableString>
    {
        /// <summary>A string, or text made in the current language.</summary>
        internal readonly object Data;

        public LocalisableString(string text)
        {
            Data = text;
        }

        internal LocalisableString(ILocalisableStringData data)
        {
            Data = data;
        }

        /// <summary>An interpolated string whose localisable parts follow the current language.</summary>
        public static LocalisableString Interpolate(FormattableString interpolation)
            => new LocalisableString(new LocalisableFormattableString(interpolation.Format, interpolation.GetArguments()));

        public static LocalisableString Format(string format, params object[] args)
            => new LocalisableString(new LocalisableFormattableString(format, args));

        public static bool IsNullOrEmpty(LocalisableString text) => text.Data == null || string.IsNullOrEmpty(text.ToString());

        internal string GetLocalised(ILocalisationStore store) => Data switch
        {
            string text => text,
            ILocalisableStringData data => data.GetLocalised(store),
            _ => string.Empty,
        };

        /// <summary>The text shown: made with the store the locale setting chose, else the fallback text.</summary>
        internal string Localised() => GetLocalised(LocalisationManager.Current?.CurrentParameters.Value?.Store);

        /// <summary>The fallback text, formatted with its arguments; only what shows the text makes it in the current language.</summary>
        public override string ToString() => GetLocalised(null);

        public bool Equals(LocalisableString other) => Data is string text ? other.Data is string otherText && text == otherText : Equals(Data, other.Data);

        public override bool Equals(object obj) => obj is LocalisableString other && Equals(other);

        public override int GetHashCode() => Data?.GetHashCode() ?? 0;

        public static bool operator ==(LocalisableString left, LocalisableString right) => left.Equals(right);

        public static bool operator !=(LocalisableString left, LocalisableString right) => !left.Equals(right);

        public static implicit operator LocalisableString(string text) => new LocalisableString(text);

        public static implicit operator LocalisableString(TranslatableString translatable) => new LocalisableString(translatable);
    }
}
