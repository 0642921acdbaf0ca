// A stand-in for osu!framework: a read-only view of cached dependencies.
using System;

namespace osu.Framework.Allocation
{
    public interface IReadOnlyDependencyContainer
    {
        /// <summary>The cached object for the type, or null when nothing is cached for it.</summary>
        object Get(Type type);

        T Get<T>() where T : class;

        /// <summary>Fills the object's [Resolved] properties and calls its [BackgroundDependencyLoader] methods.</summary>
        void Inject<T>(T instance) where T : class;
    }
}
