// A stand-in for osu!framework: marks a method run at load time with its parameters resolved from the dependencies.
using System;

namespace osu.Framework.Allocation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class BackgroundDependencyLoaderAttribute : Attribute
    {
        /// <param name="permitNulls">Whether a parameter missing from the dependencies is passed as null instead of failing.</param>
        public BackgroundDependencyLoaderAttribute(bool permitNulls = false)
        {
            PermitNulls = permitNulls;
        }

        public bool PermitNulls { get; }
    }
}
