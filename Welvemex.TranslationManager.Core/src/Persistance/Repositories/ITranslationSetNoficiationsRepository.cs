/*
 * Repository contract for translation-set notifications, joining key and id access with a lookup
 * that returns one notifications record for a set Guid.
 */
using Welvemex.TranslationManager.Core.Models;
using System;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public interface ITranslationSetNoficiationsRepository : ITranslationKeyRepository<TranslationSetNotifications>, ITranslationRepository<TranslationSetNotifications>
    {
        TranslationSetNotifications GetBySetKey(Guid setKey);
    }
}
