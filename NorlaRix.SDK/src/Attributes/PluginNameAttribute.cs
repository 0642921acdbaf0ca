/*
 * Marks a class with a name string, stored by the constructor and read through Name.
 */
using System;

namespace NorlaRix.SDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public string Name { get; }

        public PluginNameAttribute(string name)
        {
            Name = name;
        }
    }
}
