using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// Event args that affect a node
    /// </summary>
    public class TranslationNodeEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="node"></param>
        public TranslationNodeEventArgs(TranslationNode node)
        {
            Node = node;
        }

        /// <summary>
        /// Translation Node the event effects
        /// </summary>
        public TranslationNode Node { get; set; }

        /// <summary>
        /// Cancels the event
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// event args for an event that affects a node, and a IContent node in the site.
    /// </summary>
    public class TranslationNodeContentEventArgs : TranslationNodeEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="content"></param>
        public TranslationNodeContentEventArgs(TranslationNode node, IContent content) : base(node)
        {
            Target = content;
        }

        /// <summary>
        /// The target content node that was created.
        /// </summary>
        public IContent Target { get; set; }
    }


}
