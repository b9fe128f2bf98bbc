using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.Collections.Generic;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// service for retreving the status of a translation for a give content node
    /// </summary>
    public class TranslationStatusService
    {
        private readonly IContentService contentService;
        private readonly TranslationJobService jobService;
        private readonly TranslationNodeService nodeService;
        private readonly TranslationSetService setService;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="jobService"></param>
        /// <param name="nodeService"></param>
        /// <param name="setService"></param>
        /// <param name="contentService"></param>
        public TranslationStatusService( TranslationJobService jobService, TranslationNodeService nodeService, TranslationSetService setService, IContentService contentService)
        {
            this.jobService = jobService;
            this.nodeService = nodeService;
            this.setService = setService;
            this.contentService = contentService;
        }

        /// <summary>
        /// gets the translation status of a node
        /// </summary>
        /// <param name="id">the id of the node we are interested in - the source of a translation set</param>
        /// <param name="ignorePending">if true then pending items will not be included in the list</param>
        /// <returns></returns>
        public IEnumerable<TranslationNodeStatus> GetTranslationStatus(int id, bool ignorePending)
        {
            var content = contentService.GetById(id);
            return GetTranslationStatus(content, ignorePending);
        }

        /// <summary>
        /// gets the translation status of a node
        /// </summary>
        /// <param name="content">the node we are interested in - the source of a translation set</param>
        /// <param name="ignorePending">if true then pending items will not be included in the list</param>
        /// <returns></returns>
        public IEnumerable<TranslationNodeStatus> GetTranslationStatus(IContent content, bool ignorePending)
        {
            // An unknown id gives null content. That yields an empty list, not an exception.
            if (content == null) return Enumerable.Empty<TranslationNodeStatus>();

            var languages = new List<TranslationNodeStatus>();

            var sets = setService.GetSetsByPath(content.Path);
            // Only nodes tied to the page's current version are returned. They are the ones marked
            // IsCurrent below.
            var nodes = nodeService.GetForContentVersion(content, content.VersionId, ignorePending);

            // Every node found for the current version counts as current for its culture.
            languages.AddRange(nodes.Select(x => CreateNodeStatus(content.Id, x, x.Culture, true)));

            // see if there is anything in the sets that haven't been handled
            // yet. 
            foreach (var set in sets)
            {
                // Languages in a set that have no node for the current version are filled in here.
                // Sites with a null culture are matched by name but skipped just below.
                foreach (var site in set.Sites.Where(x => !nodes.Any(n => n.Culture.Name == x.Culture?.Name)))
                {
                    if (site.Culture == null) continue;

                    // The latest node for that culture belongs to an older version, so it is
                    // listed with IsCurrent false.
                    var node = nodeService.GetLatestNode(content.Id, site.Culture.Name, ignorePending);
                    // A language that was never translated gets a placeholder row with Id -1 and
                    // Created as DateTime.MinValue. The UI reads these values as pending.
                    if (node != null)
                        languages.Add(CreateNodeStatus(content.Id, node, site.Culture, false));
                    else
                        languages.Add(new TranslationNodeStatus()
                        {
                            ContentId = content.Id,
                            Created = System.DateTime.MinValue,
                            IsCurrent = false,
                            Id = -1,
                            LanguageName = site.Culture.DisplayName,
                            Status = NodeStatus.WorkingItem,
                            CultureName = site.Culture.Name
                        });
                }
            }

            // update sort order of the nodes

            var newContentVersions = contentService.GetVersionIds(content.Id, 20).ToArray();

            // Only the newest 20 versions are fetched. A status whose version isn't among them
            // gets index -1 from FindIndex. Rows without a versionId keep the default versionPos
            // of 20 from CreateNodeStatus.
            if (newContentVersions.Count() > 0)
            {
                foreach (var status in languages.Where(x => x.versionId > 0))
                {
                    // versionPos is the index in the version list, so 0 is the first id returned.
                    // For example, with versions [105, 98, 90] and versionId 98, versionPos is 1.
                    status.versionPos = System.Array.FindIndex(newContentVersions, (x) => x.Equals(status.versionId) );
                }   
            }

            // Rows are sorted by display name, so the order never depends on whether a row came
            // from a node or a placeholder.
            return languages.OrderBy(x => x.LanguageName);
        }

        /// <summary>
        /// get node status for a node based on it's id on the other side 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ignorePending"></param>
        /// <returns></returns>
        public IEnumerable<TranslationNodeStatus> GetStatusForTarget(int id, bool ignorePending)
        {
            var content = contentService.GetById(id);

            if (content == null) return Enumerable.Empty<TranslationNodeStatus>();

            var returnValue = new List<TranslationNodeStatus>();

            // A target page can belong to several sets. Each set can add at most one status row.
            var sets = setService.GetSetsByTargetPath(content.Path);

            foreach(var set in sets)
            {
                // The source page is looked up first, so the target's row is taken from the full
                // source status. That keeps the current and pending rules the same on both sides.
                var other = nodeService.GetMasterFromTarget(content, set);
                if (other != null)
                {
                    var status = GetTranslationStatus(other, ignorePending);
                    if (status.Any())
                    {
                        var culture = setService.GetTargetCulture(set, content.Path);
                        if (culture != null)
                        {
                            // Rows are matched by display name, not culture name. Two cultures
                            // with the same display name would match the first row.
                            var item = status.FirstOrDefault(x => x.LanguageName == culture.DisplayName);
                            if (item != null)
                            {
                                returnValue.Add(item);
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A null node still gives a row with the culture names and versionPos 20, the limit used
        /// for sorting. Id, dates and Status keep their defaults.
        /// </summary>
        private TranslationNodeStatus CreateNodeStatus(int contentId, TranslationNode node, CultureInfoView culture, bool current)
        {
            var status = new TranslationNodeStatus()
            {
                ContentId = contentId,
                LanguageName = culture.DisplayName,
                CultureName = culture.Name,
                IsCurrent = current,
                versionPos = 20
            };

            if (node == null)
                return status;

            status.Id = node.Id;
            status.Created = node.Created;
            status.Updated = node.Updated;
            status.Status = node.Status;

            // The version id and date are set only when the version still exists. Otherwise
            // versionId stays 0, and the sort step skips that row.
            var version = this.contentService.GetVersion(node.ContentVersionId);
            if (version != null)
            {
                status.versionId = node.ContentVersionId;
                status.VersionDate = version.UpdateDate;
            }

            // If no job holds the node, JobId stays 0 and JobStatus keeps its default.
            var job = jobService.GetJobByNodeId(node.Id);
            if (job != null)
            {
                status.JobId = job.Id;
                status.JobStatus = job.Status;
            }

            return status;
        }
    }

    /// <summary>
    /// represents the status of a node for display in the UI
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy) ) ]
    public class TranslationNodeStatus
    {
        /// <summary>
        /// Id of the translation node (for actions like preview)
        /// on pending items this is -1
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// the id of the content node
        /// </summary>
        public int ContentId { get; set; }

        /// <summary>
        /// the name of the language (display name)
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// the name of the culture (URL thing)
        /// </summary>
        public string CultureName { get; set; }

        /// <summary>
        /// is this the most recent translation for the language
        /// </summary>
        public bool IsCurrent { get; set; }

        /// <summary>
        /// when the node was created
        /// note - minvalue for nodes that are pending
        /// </summary>
        public System.DateTime Created { get; set; }

        /// <summary>
        /// when the node was updated (if created aren't set)
        /// note - minvalue for nodes that are pending
        /// </summary>
        public System.DateTime Updated { get; set; }

        /// <summary>
        /// Version id from the umbraco entry
        /// </summary>
        public int versionId { get; set; }

        /// <summary>
        /// The date of the verison
        /// </summary>
        public System.DateTime VersionDate { get; set; }

        /// <summary>
        /// the sort position of the version, based on the max number of versions we'll display.
        /// </summary>
        public int versionPos { get; set; }

        /// <summary>
        /// the status of the translation
        /// </summary>
        public NodeStatus Status { get; set; }


        /// <summary>
        /// the id of the current job
        /// </summary>
        public int JobId { get; set; }

        /// <summary>
        /// the status of the job
        /// </summary>
        public JobStatus JobStatus { get; set; }
    }
}
