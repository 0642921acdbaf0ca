/*
 * Marks a class with one author string, passed to the constructor and read through Author.
 */
using System;

namespace NorlaRix.SDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAuthorAttribute : Attribute
    {
        public string Author { get; }

        public PluginAuthorAttribute(string author)
        {
            Author = author;
        }
    }
}
