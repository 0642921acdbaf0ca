/*
 * Attribute that tags a property with a header name and an optional flag.
 */
using System;

namespace NorlaRix.Common.Beatmaps.Old.Parsers
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BeatmapHeaderAttribute : Attribute
    {
        public string Name { get; }
        /// <summary>
        /// Settable, so usages can pass it as a named argument; it stays false unless set.
        /// </summary>
        public bool AllowAnyLines { get; set; }

        public BeatmapHeaderAttribute(string name)
        {
            Name = name;
        }
    }
}
