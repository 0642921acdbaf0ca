// A stand-in for osu!framework: a format string whose arguments may be localisable text.
using System;
using System.Globalization;
using System.Linq;

namespace osu.Framework.Localisation
{
    internal class LocalisableFormattableString : ILocalisableStringData, IEquatable<LocalisableFormattableString>
    {
        private readonly string format;
        private readonly object[] args;

        public LocalisableFormattableString(string format, object[] args)
        {
            this.format = format;
            this.args = args ?? Array.Empty<object>();
        }

        public string GetLocalised(ILocalisationStore store) => Format(store, format, args);

        /// <summary>Formats with the store's culture (the current culture without a store); localisable arguments are made with the same store.</summary>
        internal static string Format(ILocalisationStore store, string format, object[] args)
        {
            object[] resolved = args.Select(a => a switch
            {
                LocalisableString l => l.GetLocalised(store),
                ILocalisableStringData d => d.GetLocalised(store),
                _ => a,
            }).ToArray();

            return string.Format(store?.EffectiveCulture ?? CultureInfo.CurrentCulture, format, resolved);
        }

        public bool Equals(LocalisableFormattableString other) => other != null && format == other.format && args.SequenceEqual(other.args);

        public override bool Equals(object obj) => obj is LocalisableFormattableString other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(format, args.Length);
    }
}
