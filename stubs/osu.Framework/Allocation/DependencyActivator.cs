// A stand-in for osu!framework: reflection-based injection of [Resolved] properties and [BackgroundDependencyLoader] methods.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace osu.Framework.Allocation
{
    /// <summary>
    /// Injects by reflection alone, from a plan cached per runtime type, and does nothing for
    /// [Cached] members, which osu!framework caches as dependencies for the object's children.
    /// </summary>
    internal static class DependencyActivator
    {
        private const BindingFlags declared_instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly NullabilityInfoContext nullability = new NullabilityInfoContext();

        internal static readonly Registry ActivatorRegistry = new Registry();

        private static readonly ConcurrentDictionary<Type, Step[]> plans = new ConcurrentDictionary<Type, Step[]>();

        /// <summary>For each class of the object's hierarchy, base first: fills its [Resolved] properties, then calls its [BackgroundDependencyLoader] method.</summary>
        public static void Activate(object target, IReadOnlyDependencyContainer dependencies)
        {
            foreach (var step in plans.GetOrAdd(target.GetType(), createPlan))
            {
                if (step.Property != null)
                {
                    setProperty(target, step.Property, resolve(step.Property.PropertyType, dependencies, step.CanBeNull[0], step.DeclaringType));
                    continue;
                }

                var parameters = step.Method.GetParameters();
                object[] arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    arguments[i] = resolve(parameters[i].ParameterType, dependencies, step.CanBeNull[i], step.DeclaringType);

                try
                {
                    step.Method.Invoke(target, arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>The injection steps of a type, worked out once: its classes base first, each with its [Resolved] properties, then its loader.</summary>
        private static Step[] createPlan(Type type)
        {
            var hierarchy = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                hierarchy.Add(t);

            hierarchy.Reverse();

            var steps = new List<Step>();

            foreach (Type t in hierarchy)
            {
                foreach (PropertyInfo property in t.GetProperties(declared_instance))
                {
                    var attribute = property.GetCustomAttribute<ResolvedAttribute>();
                    if (attribute != null)
                        steps.Add(new Step { DeclaringType = t, Property = property, CanBeNull = new[] { attribute.CanBeNull || isNullable(property) } });
                }

                foreach (MethodInfo method in t.GetMethods(declared_instance))
                {
                    var loader = method.GetCustomAttribute<BackgroundDependencyLoaderAttribute>();
                    if (loader != null)
                        steps.Add(new Step { DeclaringType = t, Method = method, CanBeNull = method.GetParameters().Select(p => loader.PermitNulls || isNullable(p) || p.HasDefaultValue).ToArray() });
                }
            }

            return steps.ToArray();
        }

        private class Step
        {
            public Type DeclaringType;
            public PropertyInfo Property;
            public MethodInfo Method;
            public bool[] CanBeNull;
        }

        private static object resolve(Type type, IReadOnlyDependencyContainer dependencies, bool canBeNull, Type requestedBy)
        {
            object value = dependencies?.Get(type);
            if (value == null && !canBeNull)
                throw new DependencyNotRegisteredException(type, requestedBy);

            return value;
        }

        private static void setProperty(object target, PropertyInfo property, object value)
        {
            MethodInfo setter = property.GetSetMethod(true);
            if (setter != null)
            {
                setter.Invoke(target, new[] { value });
                return;
            }

            // a get-only auto-property: write its backing field
            FieldInfo backingField = property.DeclaringType?.GetField($"<{property.Name}>k__BackingField", declared_instance);
            backingField?.SetValue(target, value);
        }

        private static bool isNullable(PropertyInfo property)
        {
            lock (nullability)
                return Nullable.GetUnderlyingType(property.PropertyType) != null || nullability.Create(property).WriteState == NullabilityState.Nullable;
        }

        private static bool isNullable(ParameterInfo parameter)
        {
            lock (nullability)
                return Nullable.GetUnderlyingType(parameter.ParameterType) != null || nullability.Create(parameter).WriteState == NullabilityState.Nullable;
        }

        internal class Registry : IDependencyActivatorRegistry
        {
            private readonly HashSet<Type> registered = new HashSet<Type>();

            public bool IsRegistered(Type type)
            {
                lock (registered)
                    return registered.Contains(type);
            }

            /// <summary>
            /// Only the type is recorded; the injector and cacher are ignored, so Activate always
            /// injects by reflection, whereas osu!framework runs a registered type's injector and
            /// cacher in place of reflection.
            /// </summary>
            public void Register(Type type, InjectDependencyDelegate injector, CacheDependencyDelegate cacher)
            {
                lock (registered)
                    registered.Add(type);
            }
        }
    }
}
