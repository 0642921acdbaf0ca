// A stand-in for osu!framework: thrown when a required dependency is not cached.
using System;

namespace osu.Framework.Allocation
{
    public class DependencyNotRegisteredException : Exception
    {
        public DependencyNotRegisteredException(Type type, Type requestedBy)
            : base($"{requestedBy?.ReadableName()} requested {type.ReadableName()}, which is not cached.")
        {
        }
    }

    internal static class TypeNameExtensions
    {
        public static string ReadableName(this Type type) => type.IsGenericType
            ? $"{type.Name.Split('`')[0]}<{string.Join(", ", Array.ConvertAll(type.GetGenericArguments(), ReadableName))}>"
            : type.Name;
    }
}
