// A stand-in for osu!framework: marks a method run at load time with its parameters resolved from the dependencies.
using System;

namespace osu.Framework.Allocation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class BackgroundDependencyLoaderAttribute : Attribute
    {
    }
}
