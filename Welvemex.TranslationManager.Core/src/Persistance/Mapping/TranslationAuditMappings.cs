/*
 * Extension methods that copy audit entries field by field between the TranslationAuditItemDto
 * database row and the TranslationAuditItem model, in both directions.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationAuditMappings
    {
        public static TranslationAuditItem ToModel(this TranslationAuditItemDto dto)
        {
            // The stored int is cast straight to TranslationEventType, with no range check; a
            // number that matches no enum member is kept as it is.
            return new TranslationAuditItem
            {
                Id = dto.Id,
                JobId = dto.JobId,
                UserId = dto.UserId,
                Username = dto.Username,
                EventDate = dto.EventDate,
                EventType = (TranslationEventType)dto.EventType,
                Comment = dto.Comment,
            };
        }

        public static TranslationAuditItemDto ToDto(this TranslationAuditItem model)
        {
            // The enum goes back as its underlying int, so ToModel followed by ToDto keeps the
            // same event number.
            return new TranslationAuditItemDto
            {
                Id = model.Id,
                JobId = model.JobId,
                UserId = model.UserId,
                Username = model.Username,
                EventDate = model.EventDate,
                EventType = (int)model.EventType,
                Comment = model.Comment,
            };
        }
    }
}
