/*
 * Attribute that tags a property with a name; AttributeUsage restricts it to properties only.
 */
using System;

namespace NorlaRix.Common.Beatmaps.Old.Parsers
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BeatmapPropertyAttribute : Attribute
    {
        public string Name { get; }

        public BeatmapPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}
