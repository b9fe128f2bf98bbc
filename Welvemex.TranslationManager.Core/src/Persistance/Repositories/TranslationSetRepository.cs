/*
 * Repository for Translate_Sets rows that inherits the id, key, paging and delete operations and
 * converts between TranslationSetDto and TranslationSet through TranslationSetMapping.
 */
using NPoco;
using Umbraco.Core.Logging;
using Umbraco.Core.Scoping;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    internal class TranslationSetRepository : TranslationRepositoryKeyBase<TranslationSetDto, TranslationSet>, ITranslationSetRepository
    {
        /// <summary>
        /// The table name must match TranslationSetDto's TableName, because the base class builds
        /// raw SQL from it.
        /// </summary>
        public TranslationSetRepository(IScopeAccessor scopeAccessor, ILogger logger):
            base(scopeAccessor, logger, "Translate_Sets")
        {
        }

        #region mappers

        public override TranslationSetDto ConvertToDto(TranslationSet model) => TranslationSetMapping.ToDto(model);

        public override TranslationSet ConvertToModel(TranslationSetDto dto) => TranslationSetMapping.ToModel(dto);

        #endregion
    }
}
