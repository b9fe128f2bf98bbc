using Welvemex.TranslationManager.Core.Models;
using System.Linq;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// arguments for an event that affects a single job
    /// </summary>
    public class TranslationEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="job">The job the event effects</param>
        public TranslationEventArgs(TranslationJob job)
        {
            // Job is stored as given and not checked for null, so handlers must cope with a null
            // job. Publish stays false with this overload.
            Job = job;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="job">The job the event effects</param>
        /// <param name="publish">Calls for the node to published after creation/update</param>
        public TranslationEventArgs(TranslationJob job, bool publish)
        {
            // Publish is only a request carried to the handlers. Nothing in this class acts on it.
            Job = job;
            Publish = publish;
        }

        /// <summary>
        /// The job the event effects
        /// </summary>
        public TranslationJob Job { get; set; }

        /// <summary>
        /// Calls for the node to published after creation/update
        /// </summary>
        public bool Publish { get; set; }

        /// <summary>
        /// Cancels the event
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Sets an alert message if cancelled
        /// </summary>
        public string CancellationMessage { get; set; }
    }

    /// <summary>
    /// Event arguments for the status update
    /// </summary>
    public class TranslationStatusEventArgs
    {
        /// <param name="job">the job being changed</param>
        /// <param name="oldStatus">the old status</param>
        public TranslationStatusEventArgs(TranslationJob job, JobStatus oldStatus)
        {
            // OldStatus holds the status from before the change. The new status is read from
            // Job.Status, so handlers can compare the two.
            Job = job;
            OldStatus = oldStatus;
        }

        /// <summary>
        /// the job being chnaged
        /// </summary>
        public TranslationJob Job { get; set; }

        /// <summary>
        /// the old status of the job
        /// </summary>
        public JobStatus OldStatus { get; set; }

    }

    /// <summary>
    /// Event args for the event that affects a job, and a partial list of nodes from that set.
    /// </summary>
    public class TranslationPartialEventArgs : TranslationEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="job"></param>
        /// <param name="nodes"></param>
        /// <param name="publish"></param>
        public TranslationPartialEventArgs(TranslationJob job, System.Collections.Generic.IEnumerable<TranslationNode> nodes, bool publish, int userId)
            : base(job, publish)
        {
            // The nodes are copied into a list right away, so a lazy query is run only once. Later
            // changes to the source sequence won't show in Nodes. A null sequence throws here.
            Nodes = nodes.ToList();
            // UserId is kept so handlers can credit the work to the user who started it and not to
            // whoever runs the event.
            UserId = userId;
        }

        /// <summary>
        /// The nodes of the part that should be processed
        /// </summary>
        public System.Collections.Generic.List<TranslationNode> Nodes { get; set; }

        /// <summary>
        /// the user id of the user that started the operation
        /// </summary>
        public int UserId { get; set; }
    }
}
