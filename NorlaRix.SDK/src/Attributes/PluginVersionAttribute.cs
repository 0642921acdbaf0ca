/*
 * Class attribute carrying a three-part version number, where only Major is required and Minor and
 * Patch default to zero.
 */
using System;

namespace NorlaRix.SDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginVersionAttribute : Attribute
    {
        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }

        public PluginVersionAttribute(int major, int minor = 0, int patch = 0)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }
    }
}
