// A stand-in for osu!framework: marks a property filled from the dependencies at load time.
using System;

namespace osu.Framework.Allocation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ResolvedAttribute : Attribute
    {
        /// <summary>Whether a missing dependency leaves the property null instead of failing.</summary>
        public bool CanBeNull { get; set; }
    }
}
