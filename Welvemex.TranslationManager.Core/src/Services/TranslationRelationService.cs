using System.Linq;
using System.Collections.Generic;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// the relation service - is a service
    /// that deals with getting and saving data in the relations tables in umbraco. 
    /// </summary>
    public class TranslationRelationService
    {
        private readonly IRelationService relationService;

        private readonly int relationTypeId;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="relationService"></param>
        public TranslationRelationService(IRelationService relationService)
        {
            this.relationService = relationService;

            // lets get the relationtypeid
            var relationTypeAlias = Current.Configs.Translate().GetCoreSetting("relationType", "relateDocumentOnCopy");
            var relationType = relationService.GetRelationTypeByAlias(relationTypeAlias);
            if (relationType != null)
                relationTypeId = relationType.Id;
        }

        /// <summary>
        /// Gets all the relations from a given parentId
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IEnumerable<IRelation> GetByParentId(int id)
        {
            // When relationTypeId is 0, relations of every type are returned, not just translation
            // links.
            return relationService.GetByParentId(id)
                .Where(x => this.relationTypeId == 0 || x.RelationTypeId == this.relationTypeId);
        }

        /// <summary>
        /// Gets relations by the child id;
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IEnumerable<IRelation> GetByChildId(int id)
        {
            return relationService.GetByChildId(id)
                .Where(x => this.relationTypeId == 0 || x.RelationTypeId == this.relationTypeId);
        }

        /// <summary>
        /// saves a relation between two items
        /// Note - in 7.5 relation are unique see:
        /// https://github.com/umbraco/Umbraco-CMS/issues/3076
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        public void Save(int parent, int child)
        {
            // With relationTypeId 0 no type is found, so Save does nothing without any error.
            var relationType = relationService.GetRelationTypeById(this.relationTypeId);
            if (relationType != null)
            {
                var save = new Relation(parent, child, relationType)
                {
                    Comment = "Created by Translation Manager"
                };

                relationService.Save(save);
            }
        }
    }
}
