/*
 * Marks a class with a description string, set by the constructor and read back through
 * Description.
 */
using System;

namespace NorlaRix.SDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public PluginDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
