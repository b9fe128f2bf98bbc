/*
 * Extends the generic id-based repository for translation properties with a lookup and a delete,
 * both keyed by a node Guid.
 */
using System;
using System.Collections.Generic;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public interface ITranslationPropertyRepository : ITranslationRepository<TranslationProperty>
    {
        IEnumerable<TranslationProperty> GetByNodeKey(Guid key);
        void DeleteByNodeKey(Guid key);

    }
}
