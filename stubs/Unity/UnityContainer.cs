// Stand-in for Microsoft.Practices.Unity, the dependency injection container (outside code).
// A small working container: type mappings, instances, container-controlled and transient
// lifetimes, constructor and [Dependency] property injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance(Type type, string name, object instance, LifetimeManager lifetimeManager);
        object Resolve(Type type, string name);
        object BuildUp(Type type, object existing);
    }

    public abstract class LifetimeManager
    {
    }

    /// <summary>One instance per implementation type and name, kept by the container.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
    }

    /// <summary>A new instance on every resolve.</summary>
    public class TransientLifetimeManager : LifetimeManager
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Tuple<Type, string>, Registration> _registrations = new Dictionary<Tuple<Type, string>, Registration>();
        private readonly Dictionary<Tuple<Type, string>, object> _singletons = new Dictionary<Tuple<Type, string>, object>();

        private class Registration
        {
            public Type To;
            public object Instance;
            public bool IsSingleton;
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            lock (_sync)
            {
                // Any lifetime manager other than ContainerControlledLifetimeManager, null
                // included, is treated as transient here, whereas Unity applies each manager's own
                // rules, such as one instance per thread for PerThreadLifetimeManager.
                _registrations[Tuple.Create(from, name)] = new Registration { To = to, IsSingleton = lifetimeManager is ContainerControlledLifetimeManager };
            }
            return this;
        }

        public IUnityContainer RegisterInstance(Type type, string name, object instance, LifetimeManager lifetimeManager)
        {
            lock (_sync)
            {
                // The lifetime manager is ignored and the instance is always held, whereas Unity
                // applies the manager it is given, so an ExternallyControlledLifetimeManager there
                // keeps only a weak reference.
                _registrations[Tuple.Create(type, name)] = new Registration { Instance = instance };
            }
            return this;
        }

        public object Resolve(Type type, string name)
        {
            Registration registration;
            lock (_sync)
            {
                _registrations.TryGetValue(Tuple.Create(type, name), out registration);
            }

            if (registration == null)
            {
                if (type == typeof(IUnityContainer))
                {
                    return this;
                }
                if (type.IsInterface || type.IsAbstract)
                {
                    // Unity reports this case with ResolutionFailedException rather than
                    // InvalidOperationException.
                    throw new InvalidOperationException($"Resolution of {type.FullName} named '{name}' failed: it is not registered.");
                }
                return Build(type);
            }

            if (registration.To == null)
            {
                return registration.Instance;
            }
            if (!registration.IsSingleton)
            {
                return Build(registration.To);
            }

            var key = Tuple.Create(registration.To, name);
            lock (_sync)
            {
                if (_singletons.TryGetValue(key, out var existing))
                {
                    return existing;
                }
            }
            // Kept before its properties are injected, so a dependency cycle meets this instance.
            return Build(registration.To, instance =>
            {
                lock (_sync)
                {
                    _singletons[key] = instance;
                }
            });
        }

        public object BuildUp(Type type, object existing)
        {
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var dependency = property.GetCustomAttribute<DependencyAttribute>();
                if (dependency != null)
                {
                    property.SetValue(existing, Resolve(property.PropertyType, dependency.Name));
                }
            }
            return existing;
        }

        private object Build(Type type, Action<object> created = null)
        {
            // When two public constructors tie for the most parameters, this takes whichever comes
            // first, while Unity throws because it cannot choose; Unity also prefers a constructor
            // marked with InjectionConstructor, which this stub does not know.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException($"Resolution of {type.FullName} failed: it has no public constructor.");
            }

            var arguments = constructor.GetParameters()
                .Select(p => Resolve(p.ParameterType, p.GetCustomAttribute<DependencyAttribute>()?.Name))
                .ToArray();
            var instance = constructor.Invoke(arguments);
            created?.Invoke(instance);
            return BuildUp(type, instance);
        }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, LifetimeManager lifetimeManager) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), name, lifetimeManager);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager)
            => container.RegisterType(typeof(T), typeof(T), null, lifetimeManager);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, LifetimeManager lifetimeManager)
            => container.RegisterType(typeof(T), typeof(T), name, lifetimeManager);

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, T instance, LifetimeManager lifetimeManager)
            => container.RegisterInstance(typeof(T), null, instance, lifetimeManager);

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, string name, T instance, LifetimeManager lifetimeManager)
            => container.RegisterInstance(typeof(T), name, instance, lifetimeManager);

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type type, string name, object instance)
            => container.RegisterInstance(type, name, instance, null);

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type type, object instance, LifetimeManager lifetimeManager)
            => container.RegisterInstance(type, null, instance, lifetimeManager);

        public static T Resolve<T>(this IUnityContainer container, string name = null)
            => (T)container.Resolve(typeof(T), name);

        public static T BuildUp<T>(this IUnityContainer container, T existing)
            => (T)container.BuildUp(typeof(T), existing);
    }
}
