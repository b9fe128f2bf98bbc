// Stand-in for the Umbraco 8 back office's calls, in plain form: the health checks (list, status,
// action), the dashboards of a section for the current user, and the permissions that user groups
// can be given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Umbraco.Core.Composing;
using Umbraco.Core.Dashboards;
using Umbraco.Web.Actions;
using Umbraco.Web.Dashboards;
using Umbraco.Web.Editors;
using Umbraco.Web.HealthCheck;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.WebApi;

namespace UmbracoHost
{
    public class HealthCheckController : UmbracoAuthorizedApiController
    {
        private static HealthCheckCollection Checks => Current.Factory.GetInstance<HealthCheckCollection>();

        [HttpGet]
        public object GetAllHealthChecks()
            => Checks.GroupBy(c => c.Group).Select(g => new { Name = g.Key, Checks = g.Select(c => new { c.Id, c.Name, c.Description }) });

        [HttpGet]
        public IEnumerable<HealthCheckStatus> GetStatus(Guid id) => Checks.Single(c => c.Id == id).GetStatus().ToList();

        [HttpPost]
        public HealthCheckStatus ExecuteAction(HealthCheckAction action) => Checks.Single(c => c.Id == action.HealthCheckId).ExecuteAction(action);
    }

    public class DashboardController : UmbracoAuthorizedApiController
    {
        /// <summary>The section's dashboards, as the handlers of SendingDashboardSlimModel leave them.</summary>
        [HttpGet]
        public IEnumerable<Tab<IDashboardSlim>> GetDashboard(string section)
        {
            var tabs = Current.Factory.GetInstance<DashboardCollection>()
                .Where(d => d.Sections.Contains(section))
                .Select(d => new Tab<IDashboardSlim> { Alias = d.Alias, Label = d.Alias, Properties = new[] { new DashboardSlim { Alias = d.Alias, View = d.View } } });
            return EditorModelEventManager.EmitSendingDashboardSlimModel(tabs.ToList(), UmbracoContext).ToList();
        }
    }

    public class UserGroupsController : UmbracoAuthorizedApiController
    {
        /// <summary>The permissions a group can be given, by category.</summary>
        [HttpGet]
        public IDictionary<string, IEnumerable<object>> GetPermissions()
            => Current.Factory.GetInstance<ActionCollection>().Where(a => a.CanBePermissionAssigned)
                .GroupBy(a => a.Category).ToDictionary(g => g.Key, g => g.Select(a => (object)new { a.Alias, Letter = a.Letter.ToString(), a.Icon }));
    }
}
