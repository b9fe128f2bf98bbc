// Stand-in for the Umbraco 8 host's back-office parts (Umbraco.Web.Actions, .HealthCheck,
// .Editors, .Models.ContentEditing, .Scheduling, Umbraco.Core.Dashboards and content apps):
// permissions, health checks, dashboards, content apps and the background task runner, with the
// collection builders that composers add to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Umbraco.Core.Composing;
using Umbraco.Core.Dashboards;
using Umbraco.Core.Models.ContentEditing;
using Umbraco.Core.Models.Membership;
using Umbraco.Web.HealthCheck;

namespace Umbraco.Web.Actions
{
    public interface IAction
    {
        char Letter { get; }
        bool ShowInNotifier { get; }
        bool CanBePermissionAssigned { get; }
        string Icon { get; }
        string Alias { get; }
        string Category { get; }
    }

    public class ActionDelete : IAction
    {
        public char Letter => 'D';
        public bool ShowInNotifier => true;
        public bool CanBePermissionAssigned => true;
        public string Icon => "delete";
        public string Alias => "delete";
        public string Category => "content";
    }

    /// <summary>The permissions that user groups can be given: every IAction found.</summary>
    public class ActionCollection : BuilderCollectionBase<IAction>
    {
        public ActionCollection(IEnumerable<IAction> items) : base(items) { }
    }

    public class ActionCollectionBuilder : LazyCollectionBuilderBase<ActionCollectionBuilder, ActionCollection, IAction>
    {
        protected override ActionCollectionBuilder This => this;
    }
}

namespace Umbraco.Web.HealthCheck
{
    public enum StatusResultType { Success, Warning, Error, Info }

    [AttributeUsage(AttributeTargets.Class)]
    public class HealthCheckAttribute : Attribute
    {
        public HealthCheckAttribute(string id, string name)
        {
            Id = new Guid(id);
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public string Group { get; set; }
    }

    public class HealthCheckAction
    {
        public HealthCheckAction(string alias, Guid healthCheckId)
        {
            Alias = alias;
            HealthCheckId = healthCheckId;
        }

        public string Alias { get; set; }
        public Guid HealthCheckId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class HealthCheckStatus
    {
        public HealthCheckStatus(string message)
        {
            Message = message;
            Actions = Enumerable.Empty<HealthCheckAction>();
        }

        public string Message { get; }
        public string Description { get; set; }
        public StatusResultType ResultType { get; set; }
        public IEnumerable<HealthCheckAction> Actions { get; set; }
    }

    public abstract class HealthCheck
    {
        protected HealthCheck()
        {
            // A class without HealthCheckAttribute fails here with a NullReferenceException;
            // Umbraco's HealthCheck checks for the attribute and throws an
            // InvalidOperationException.
            var attribute = GetType().GetCustomAttribute<HealthCheckAttribute>();
            Id = attribute.Id;
            Name = attribute.Name;
            Description = attribute.Description;
            Group = attribute.Group;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string Description { get; }
        public string Group { get; }

        public abstract IEnumerable<HealthCheckStatus> GetStatus();
        public abstract HealthCheckStatus ExecuteAction(HealthCheckAction action);
    }

    public class HealthCheckCollection : BuilderCollectionBase<HealthCheck>
    {
        public HealthCheckCollection(IEnumerable<HealthCheck> items) : base(items) { }
    }

    public class HealthCheckCollectionBuilder : LazyCollectionBuilderBase<HealthCheckCollectionBuilder, HealthCheckCollection, HealthCheck>
    {
        protected override HealthCheckCollectionBuilder This => this;
    }
}

namespace Umbraco.Core.Dashboards
{
    public interface IAccessRule { }

    public interface IDashboardSlim
    {
        string Alias { get; }
        string View { get; }
    }

    public interface IDashboard : IDashboardSlim
    {
        string[] Sections { get; }
        IAccessRule[] AccessRules { get; }
    }

    public class DashboardSlim : IDashboardSlim
    {
        public string Alias { get; set; }
        public string View { get; set; }
    }
}

namespace Umbraco.Core.Models.ContentEditing
{
    public class ContentApp
    {
        public string Alias { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string View { get; set; }
        public int Weight { get; set; }
    }

    public interface IContentAppFactory
    {
        ContentApp GetContentAppFor(object source, IEnumerable<IReadOnlyUserGroup> userGroups);
    }
}

namespace Umbraco.Web.ContentApps
{
    public class ContentAppFactoryCollection : BuilderCollectionBase<IContentAppFactory>
    {
        public ContentAppFactoryCollection(IEnumerable<IContentAppFactory> items) : base(items) { }

        public IEnumerable<ContentApp> GetContentAppsFor(object source, IEnumerable<IReadOnlyUserGroup> groups)
            => this.Select(f => f.GetContentAppFor(source, groups)).Where(a => a != null).OrderBy(a => a.Weight).ToList();
    }

    public class ContentAppFactoryCollectionBuilder : OrderedCollectionBuilderBase<ContentAppFactoryCollectionBuilder, ContentAppFactoryCollection, IContentAppFactory>
    {
        protected override ContentAppFactoryCollectionBuilder This => this;
    }
}

namespace Umbraco.Core.Models.Sections
{
    public interface ISection
    {
        string Alias { get; }
        string Name { get; }
    }
}

namespace Umbraco.Web.Sections
{
    using Umbraco.Core.Models.Sections;

    /// <summary>The back office's sections, in the order they are appended.</summary>
    public class SectionCollection : BuilderCollectionBase<ISection>
    {
        public SectionCollection(IEnumerable<ISection> items) : base(items) { }
    }

    public class SectionCollectionBuilder : OrderedCollectionBuilderBase<SectionCollectionBuilder, SectionCollection, ISection>
    {
        protected override SectionCollectionBuilder This => this;
    }
}

namespace Umbraco.Web.Dashboards
{
    public class DashboardCollection : BuilderCollectionBase<IDashboard>
    {
        public DashboardCollection(IEnumerable<IDashboard> items) : base(items) { }
    }

    public class DashboardCollectionBuilder : LazyCollectionBuilderBase<DashboardCollectionBuilder, DashboardCollection, IDashboard>
    {
        protected override DashboardCollectionBuilder This => this;
    }
}

namespace Umbraco.Web.Models.ContentEditing
{
    public class Tab<T>
    {
        public int Id { get; set; }
        public string Alias { get; set; }
        public string Label { get; set; }
        public IEnumerable<T> Properties { get; set; }
    }

    public class ContentPropertyDisplay
    {
        public string Alias { get; set; }
        public string Label { get; set; }
        public object Value { get; set; }
        public string Editor { get; set; }
    }
}

namespace Umbraco.Web.Editors
{
    public class EditorModelEventArgs<T> : EventArgs
    {
        public EditorModelEventArgs(T model, UmbracoContext umbracoContext)
        {
            Model = model;
            UmbracoContext = umbracoContext;
        }

        public T Model { get; set; }
        public UmbracoContext UmbracoContext { get; }
    }

    public static class EditorModelEventManager
    {
        public static event Core.Events.TypedEventHandler<System.Web.Http.Filters.HttpActionExecutedContext, EditorModelEventArgs<IEnumerable<Models.ContentEditing.Tab<IDashboardSlim>>>> SendingDashboardSlimModel;

        /// <summary>Lets the handlers change the dashboards that a user is sent.</summary>
        public static IEnumerable<Models.ContentEditing.Tab<IDashboardSlim>> EmitSendingDashboardSlimModel(IEnumerable<Models.ContentEditing.Tab<IDashboardSlim>> model, UmbracoContext context)
        {
            var args = new EditorModelEventArgs<IEnumerable<Models.ContentEditing.Tab<IDashboardSlim>>>(model, context);
            // Handlers are invoked with null as the sender, whereas in Umbraco they get the
            // action's HttpActionExecutedContext.
            SendingDashboardSlimModel?.Invoke(null, args);
            return args.Model;
        }
    }
}

namespace Umbraco.Web
{
    using Umbraco.Web.Actions;
    using Umbraco.Web.ContentApps;
    using Umbraco.Web.Dashboards;

    public static class CompositionExtensions
    {
        public static ContentAppFactoryCollectionBuilder ContentApps(this Composition composition)
            => composition.WithCollectionBuilder<ContentAppFactoryCollectionBuilder>();

        public static HealthCheckCollectionBuilder HealthChecks(this Composition composition)
            => composition.WithCollectionBuilder<HealthCheckCollectionBuilder>();

        public static DashboardCollectionBuilder Dashboards(this Composition composition)
            => composition.WithCollectionBuilder<DashboardCollectionBuilder>();

        public static Sections.SectionCollectionBuilder Sections(this Composition composition)
            => composition.WithCollectionBuilder<Sections.SectionCollectionBuilder>();

        public static ActionCollectionBuilder Actions(this Composition composition)
            => composition.WithCollectionBuilder<ActionCollectionBuilder>();
    }
}

namespace Umbraco.Web.Scheduling
{
    public interface IBackgroundTask : IDisposable
    {
        Task RunAsync(CancellationToken token);
    }

    public interface IBackgroundTaskRunner<in T> where T : class, IBackgroundTask
    {
        void Add(T task);
        bool TryAdd(T task);
    }

    /// <summary>Runs each task it is given on the thread pool; stops them when shut down.</summary>
    public class BackgroundTaskRunner<T> : IBackgroundTaskRunner<T>, IDisposable where T : class, IBackgroundTask
    {
        private readonly CancellationTokenSource shutdown = new CancellationTokenSource();
        private readonly List<T> tasks = new List<T>();

        /// <summary>
        /// The logger is ignored, and tasks are not queued: Add starts each task on the thread pool
        /// at once, so several can run side by side, unlike Umbraco's runner, which takes its tasks
        /// one after another.
        /// </summary>
        public BackgroundTaskRunner(string name, Core.Logging.ILogger logger)
        {
            Name = name;
        }

        public string Name { get; }

        public void Add(T task)
        {
            tasks.Add(task);
            Task.Run(() => task.RunAsync(shutdown.Token));
        }

        /// <summary>
        /// TryAdd always returns true, and Add accepts tasks even after Shutdown, whereas Umbraco's
        /// runner refuses them once it has shut down (TryAdd gives false, Add throws).
        /// </summary>
        public bool TryAdd(T task)
        {
            Add(task);
            return true;
        }

        public void Shutdown()
        {
            shutdown.Cancel();
            foreach (var task in tasks) task.Dispose();
        }

        public void Dispose() => Shutdown();
    }

    /// <summary>A task run after a delay, then every period until the runner shuts down.</summary>
    public abstract class RecurringTaskBase : IBackgroundTask
    {
        private readonly int delayMilliseconds;
        private readonly int periodMilliseconds;

        /// <summary>
        /// The runner is ignored: the task repeats inside its own RunAsync loop, whereas Umbraco's
        /// recurring task adds itself back to the runner after each period.
        /// </summary>
        protected RecurringTaskBase(IBackgroundTaskRunner<RecurringTaskBase> runner, int delayMilliseconds, int periodMilliseconds)
        {
            this.delayMilliseconds = delayMilliseconds;
            this.periodMilliseconds = periodMilliseconds;
        }

        public virtual bool IsAsync => false;
        public virtual bool RunsOnShutdown => false;

        public virtual bool PerformRun() => false;
        public virtual Task<bool> PerformRunAsync(CancellationToken token) => Task.FromResult(PerformRun());

        public async Task RunAsync(CancellationToken token)
        {
            try
            {
                await Task.Delay(delayMilliseconds, token);
                while (!token.IsCancellationRequested)
                {
                    var again = IsAsync ? await PerformRunAsync(token) : PerformRun();
                    if (!again) return;
                    await Task.Delay(periodMilliseconds, token);
                }
            }
            catch (TaskCanceledException) { }
        }

        public virtual void Dispose() { }
    }
}

namespace Umbraco.Core.Configuration.Grid
{
    public interface IGridEditorConfig
    {
        string Name { get; }
        string Alias { get; }
        string View { get; }
        IDictionary<string, object> Config { get; }
    }

    public interface IGridEditorsConfig
    {
        IEnumerable<IGridEditorConfig> Editors { get; }
    }

    public interface IGridConfig
    {
        IGridEditorsConfig EditorsConfig { get; }
    }

    /// <summary>The grid editors listed in the site's config/grid.editors.config.js.</summary>
    public class GridConfig : IGridConfig, IGridEditorsConfig
    {
        private class Editor : IGridEditorConfig
        {
            public string Name { get; set; }
            public string Alias { get; set; }
            public string View { get; set; }
            public IDictionary<string, object> Config { get; set; }
        }

        /// <summary>
        /// Only the given file is read, and a missing file gives an empty list; Umbraco's
        /// GridConfig also adds the grid editors that package manifests declare.
        /// </summary>
        public GridConfig(string file)
        {
            Editors = System.IO.File.Exists(file)
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<Editor>>(System.IO.File.ReadAllText(file))
                : new List<Editor>();
        }

        public IGridEditorsConfig EditorsConfig => this;
        public IEnumerable<IGridEditorConfig> Editors { get; }
    }
}
