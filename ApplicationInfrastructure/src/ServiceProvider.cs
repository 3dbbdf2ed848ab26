/*
 * Builds one Autofac container from the classes marked with AutofacAttribute in the given
 * assemblies, plus any ready-made instances, and resolves services from it. Build must run before
 * Get, because _container stays null until then; IsBuilt lets callers check first. Calling Build
 * again replaces the whole container.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Application.Core;
using Autofac;

namespace Application
{
    /// <summary>
    /// One container for the process: every class marked [Autofac] in the given assemblies is
    /// registered as its interfaces, [Autofac(true)] as one shared instance.
    /// </summary>
    public class ServiceProvider
    {
        private IContainer _container;

        public static ServiceProvider Instance { get; } = new ServiceProvider();

        public bool IsBuilt => _container != null;

        public void Build(IEnumerable<Assembly> assemblies, params object[] instances)
        {
            var builder = new ContainerBuilder();
            // Distinct keeps an assembly passed twice from registering its types twice.
            foreach (var type in assemblies.Distinct().SelectMany(a => a.GetTypes()))
            {
                var attribute = type.GetCustomAttribute<AutofacAttribute>();
                // Abstract classes cannot be constructed, so they are skipped even when marked.
                if (attribute == null || type.IsAbstract) continue;
                // Services resolve only through the interfaces the class implements, not through
                // the class itself.
                var registration = builder.RegisterType(type).AsImplementedInterfaces();
                if (attribute.SingleInstance) registration.SingleInstance();
            }
            foreach (var instance in instances)
            {
                // Instances are registered after the scanned classes, so for a shared interface
                // the instance is the one resolved.
                builder.RegisterInstance(instance).AsImplementedInterfaces();
            }
            _container = builder.Build();
        }

        public T Get<T>() => _container.Resolve<T>();
    }
}
