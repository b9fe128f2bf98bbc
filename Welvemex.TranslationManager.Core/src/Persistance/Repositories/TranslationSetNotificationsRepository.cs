/*
 * Repository for rows of the Translate_Sets_Notifications table. It adds a lookup by set key to
 * the inherited key and id operations, and converts rows through TranslationSetNotifyMapping.
 */
using System;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    internal class TranslationSetNotificationsRepository : TranslationRepositoryKeyBase<TranslationSetNotificationsDto, TranslationSetNotifications>, ITranslationSetNoficiationsRepository
    {

        public TranslationSetNotificationsRepository(IScopeAccessor scopeAccessor, ILogger logger) : 
            base(scopeAccessor, logger, "Translate_Sets_Notifications")
        {
        }

        /// <summary>
        /// Returns the first row whose SetKey matches, or null when none does. If several rows
        /// match, no ORDER BY fixes which one comes back.
        /// </summary>
        public TranslationSetNotifications GetBySetKey(Guid setKey)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationSetNotificationsDto>(x => x.SetKey == setKey);

            var dto = Database.FirstOrDefault<TranslationSetNotificationsDto>(sql);
            if (dto == null)
                return null;

            return ConvertToModel(dto);
        }

        #region mappers

        public override TranslationSetNotificationsDto ConvertToDto(TranslationSetNotifications model) => TranslationSetNotifyMapping.ToDto(model);

        public override TranslationSetNotifications ConvertToModel(TranslationSetNotificationsDto dto) => TranslationSetNotifyMapping.ToModel(dto);

        #endregion
    }
}
