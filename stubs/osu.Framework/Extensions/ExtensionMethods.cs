// A stand-in for osu!framework: general extension methods.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;

namespace osu.Framework.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>The [Description] of an enum value, or its name when it has none.</summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>Blocks until the task ends, rethrowing its exception as it is.</summary>
        public static void WaitSafely(this Task task) => task.GetAwaiter().GetResult();
    }
}
