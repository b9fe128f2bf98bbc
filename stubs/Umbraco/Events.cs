// Stand-in for the Umbraco 8 host's events (Umbraco.Core.Events): the save and move event
// arguments that the content service raises.
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models;

namespace Umbraco.Core.Events
{
    public delegate void TypedEventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e);

    public class CancellableEventArgs : System.EventArgs
    {
        /// <summary>
        /// Cancel can always be set here; Umbraco throws when the event arguments do not allow
        /// cancelling.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class SaveEventArgs<TEntity> : CancellableEventArgs
    {
        public SaveEventArgs(IEnumerable<TEntity> entities)
        {
            SavedEntities = entities.ToList();
        }

        public IEnumerable<TEntity> SavedEntities { get; }
    }

    public class ContentSavingEventArgs : SaveEventArgs<IContent>
    {
        public ContentSavingEventArgs(IEnumerable<IContent> entities) : base(entities) { }
    }

    public class ContentSavedEventArgs : SaveEventArgs<IContent>
    {
        public ContentSavedEventArgs(IEnumerable<IContent> entities) : base(entities) { }
    }

    public class MoveEventInfo<TEntity>
    {
        public MoveEventInfo(TEntity entity, string originalPath, int newParentId)
        {
            Entity = entity;
            OriginalPath = originalPath;
            NewParentId = newParentId;
        }

        public TEntity Entity { get; }
        public string OriginalPath { get; }
        public int NewParentId { get; }
    }

    public class MoveEventArgs<TEntity> : CancellableEventArgs
    {
        public MoveEventArgs(params MoveEventInfo<TEntity>[] moveInfo)
        {
            MoveInfoCollection = moveInfo;
        }

        public IEnumerable<MoveEventInfo<TEntity>> MoveInfoCollection { get; }
    }
}
