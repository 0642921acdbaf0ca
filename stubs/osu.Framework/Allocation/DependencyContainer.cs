// A stand-in for osu!framework: cached dependencies, looked up by type (the type cached under first, then any cached object of that type), falling back to a parent.
using System;
using System.Collections.Generic;

namespace osu.Framework.Allocation
{
    public class DependencyContainer : IReadOnlyDependencyContainer
    {
        private readonly IReadOnlyDependencyContainer parent;

        // insertion order is kept so that an assignable lookup prefers the latest cached object
        private readonly List<KeyValuePair<Type, object>> cache = new List<KeyValuePair<Type, object>>();

        public DependencyContainer(IReadOnlyDependencyContainer parent = null)
        {
            this.parent = parent;
        }

        /// <summary>Caches the object under its runtime type.</summary>
        public void Cache(object instance)
        {
            ArgumentNullException.ThrowIfNull(instance);
            CacheAs(instance.GetType(), instance);
        }

        /// <summary>Caches the object under T.</summary>
        public void CacheAs<T>(T instance) where T : class => CacheAs(typeof(T), instance);

        public void CacheAs(Type type, object instance)
        {
            ArgumentNullException.ThrowIfNull(instance);
            cache.RemoveAll(p => p.Key == type);
            cache.Add(new KeyValuePair<Type, object>(type, instance));
        }

        public object Get(Type type) => getExact(type) ?? getAssignable(type);

        public T Get<T>() where T : class => (T)Get(typeof(T));

        public void Inject<T>(T instance) where T : class => DependencyActivator.Activate(instance, this);

        private object getExact(Type type)
        {
            foreach (var pair in cache)
            {
                if (pair.Key == type)
                    return pair.Value;
            }

            return parent switch
            {
                DependencyContainer container => container.getExact(type),
                null => null,
                _ => parent.Get(type),
            };
        }

        private object getAssignable(Type type)
        {
            for (int i = cache.Count - 1; i >= 0; i--)
            {
                if (type.IsInstanceOfType(cache[i].Value))
                    return cache[i].Value;
            }

            return (parent as DependencyContainer)?.getAssignable(type);
        }
    }
}
