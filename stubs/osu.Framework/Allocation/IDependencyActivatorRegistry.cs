// A stand-in for osu!framework: the registry a type may add itself to before its dependencies are injected.
using System;

namespace osu.Framework.Allocation
{
    public delegate void InjectDependencyDelegate(object target, IReadOnlyDependencyContainer dependencies);

    public delegate IReadOnlyDependencyContainer CacheDependencyDelegate(object target, IReadOnlyDependencyContainer dependencies);

    public interface IDependencyActivatorRegistry
    {
        bool IsRegistered(Type type);

        /// <summary>Registers a type; a null injector leaves the type to reflection-based injection.</summary>
        void Register(Type type, InjectDependencyDelegate injector, CacheDependencyDelegate cacher);
    }
}
