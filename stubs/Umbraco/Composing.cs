// Stand-in for the Umbraco 8 host (Umbraco.Core.Composing): composition, type loader, the
// LightInject container behind Current.Factory, collection builders and components, as the
// add-on's composers and components call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LightInject;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;

namespace Umbraco.Core.Composing
{
    public interface IComposer
    {
        void Compose(Composition composition);
    }

    public interface IUserComposer : IComposer { }

    public interface IComponent
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Appends one component.</summary>
    public abstract class ComponentComposer<TComponent> : IComposer
        where TComponent : IComponent
    {
        public virtual void Compose(Composition composition)
        {
            composition.Components().Append<TComponent>();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RuntimeLevelAttribute : Attribute
    {
        public RuntimeLevel MinLevel { get; set; } = RuntimeLevel.Install;
    }

    public interface IFactory
    {
        TService GetInstance<TService>() where TService : class;
        object GetInstance(Type type);
    }

    /// <summary>The container: LightInject, every registration a singleton unless said.</summary>
    public class Factory : IFactory
    {
        public ServiceContainer Container { get; }

        public Factory()
        {
            Container = new ServiceContainer(new ContainerOptions { EnablePropertyInjection = false });
            Container.RegisterInstance<IFactory>(this);
        }

        public TService GetInstance<TService>() where TService : class => Container.GetInstance<TService>();

        public object GetInstance(Type type) => Container.GetInstance(type);

        public object CreateInstance(Type type)
        {
            if (!Container.CanGetInstance(type, string.Empty))
                Container.Register(type, new PerRequestLifeTime());
            return Container.GetInstance(type);
        }
    }

    public static class TypeFinder
    {
        public static IEnumerable<Type> FindClassesOfType<T>() => new TypeLoader().GetTypes<T>();
    }

    /// <summary>
    /// Finds types in the assemblies loaded into the app domain; they are read once, on first use,
    /// after the host has loaded the add-ons.
    /// </summary>
    public class TypeLoader
    {
        private static readonly Lazy<Type[]> types = new Lazy<Type[]>(() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .OrderBy(t => t.FullName)
            .ToArray());

        public IEnumerable<Type> GetTypes<T>() => types.Value.Where(t => typeof(T).IsAssignableFrom(t));
    }

    public interface ICollectionBuilder
    {
        void RegisterWith(Factory factory);
    }

    /// <summary>Builds a collection of items whose types are added, lazily or directly.</summary>
    public abstract class LazyCollectionBuilderBase<TBuilder, TCollection, TItem> : ICollectionBuilder
        where TBuilder : LazyCollectionBuilderBase<TBuilder, TCollection, TItem>
        where TCollection : class, IEnumerable<TItem>
    {
        private readonly List<Func<IEnumerable<Type>>> producers = new List<Func<IEnumerable<Type>>>();
        private readonly List<Type> types = new List<Type>();

        protected abstract TBuilder This { get; }

        /// <summary>
        /// Producers here take no arguments, whereas Umbraco's lazy collection builder passes the
        /// factory to each producer.
        /// </summary>
        public TBuilder Add(Func<IEnumerable<Type>> producer)
        {
            producers.Add(producer);
            return This;
        }

        public TBuilder Add<T>() where T : TItem
        {
            types.Add(typeof(T));
            return This;
        }

        protected IEnumerable<Type> GetTypes() => types.Concat(producers.SelectMany(p => p())).Distinct().ToList();

        public void RegisterWith(Factory factory)
        {
            factory.Container.Register<TCollection>(f => CreateCollection(factory), new PerContainerLifetime());
        }

        protected virtual TCollection CreateCollection(Factory factory)
        {
            var items = GetTypes().Select(t => (TItem)factory.CreateInstance(t)).ToList();
            var ctor = typeof(TCollection).GetConstructors().Single();
            var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(IEnumerable<TItem>) ? items : factory.GetInstance(p.ParameterType)).ToArray();
            return (TCollection)ctor.Invoke(args);
        }
    }

    /// <summary>Builds a collection of item types in the order they are appended.</summary>
    public abstract class OrderedCollectionBuilderBase<TBuilder, TCollection, TItem>
        : LazyCollectionBuilderBase<TBuilder, TCollection, TItem>
        where TBuilder : OrderedCollectionBuilderBase<TBuilder, TCollection, TItem>
        where TCollection : class, IEnumerable<TItem>
    {
        /// <summary>
        /// Here an appended type that is already in the list keeps its first place, because
        /// GetTypes drops later copies; Umbraco's ordered builder moves it to the end.
        /// </summary>
        public TBuilder Append<T>() where T : TItem => Add<T>();
    }

    public abstract class BuilderCollectionBase<TItem> : IEnumerable<TItem>
    {
        private readonly TItem[] items;

        protected BuilderCollectionBase(IEnumerable<TItem> items)
        {
            this.items = items.ToArray();
        }

        public int Count => items.Length;

        public IEnumerator<TItem> GetEnumerator() => ((IEnumerable<TItem>)items).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ComponentCollection : BuilderCollectionBase<IComponent>
    {
        public ComponentCollection(IEnumerable<IComponent> items) : base(items) { }

        public void Initialize()
        {
            foreach (var component in this) component.Initialize();
        }

        /// <summary>
        /// Components are only terminated here; Umbraco's collection also disposes each disposable
        /// component and logs how long each step takes.
        /// </summary>
        public void Terminate()
        {
            foreach (var component in this.Reverse()) component.Terminate();
        }
    }

    public class ComponentCollectionBuilder : OrderedCollectionBuilderBase<ComponentCollectionBuilder, ComponentCollection, IComponent>
    {
        protected override ComponentCollectionBuilder This => this;
    }

    /// <summary>What composers register into: services, collection builders and configs.</summary>
    public class Composition
    {
        private readonly Dictionary<Type, ICollectionBuilder> builders = new Dictionary<Type, ICollectionBuilder>();

        public Composition(Factory factory, TypeLoader typeLoader, Configs configs, IRuntimeState runtimeState)
        {
            Factory = factory;
            TypeLoader = typeLoader;
            Configs = configs;
            RuntimeState = runtimeState;
        }

        internal Factory Factory { get; }
        public TypeLoader TypeLoader { get; }
        public Configs Configs { get; }
        public IRuntimeState RuntimeState { get; }

        public void RegisterUnique<TService>() where TService : class
            => Factory.Container.Register<TService>(new PerContainerLifetime());

        public void RegisterUnique<TService, TImplementing>() where TImplementing : TService
            => Factory.Container.Register<TService, TImplementing>(new PerContainerLifetime());

        public void RegisterUnique<TService>(TService instance)
            => Factory.Container.RegisterInstance(instance);

        public TBuilder WithCollectionBuilder<TBuilder>() where TBuilder : ICollectionBuilder, new()
        {
            if (!builders.TryGetValue(typeof(TBuilder), out var builder))
                builders[typeof(TBuilder)] = builder = new TBuilder();
            return (TBuilder)builder;
        }

        public ComponentCollectionBuilder Components() => WithCollectionBuilder<ComponentCollectionBuilder>();

        /// <summary>Registers the collections: composition is over.</summary>
        public IFactory CreateFactory()
        {
            foreach (var builder in builders.Values)
                builder.RegisterWith(Factory);
            return Factory;
        }
    }

    /// <summary>The ambient access to the container and its services.</summary>
    public static class Current
    {
        private static IFactory factory;

        public static IFactory Factory
        {
            get { return factory ?? throw new InvalidOperationException("No factory has been set."); }
            // Here, setting a factory again replaces the old one, whereas Umbraco throws when a
            // factory has already been set.
            set { factory = value; }
        }

        public static Configs Configs { get; set; }

        /// <summary>
        /// This throws here when no factory is set; Umbraco's Current.Logger falls back to a
        /// default logger instead.
        /// </summary>
        public static ILogger Logger => Factory.GetInstance<ILogger>();

        public static Services.ServiceContext Services => Factory.GetInstance<Services.ServiceContext>();
    }
}
