/*
 * Copies a set's notification settings between the TranslationSetNotificationsDto row and the
 * TranslationSetNotifications model. Each property maps to one property in each direction, with no
 * conversion.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationSetNotifyMapping
    {
        public static TranslationSetNotifications ToModel(this TranslationSetNotificationsDto dto)
        {
            // Pending, Submitted, Received and Approved pass through as the raw text of their
            // nullable NTEXT columns, so a null stays null.
            return new TranslationSetNotifications
            {
                Id = dto.Id,
                Key = dto.Key,
                SetKey = dto.SetKey,
                Inherit = dto.Inherit,
                Pending = dto.Pending,
                Submitted = dto.Submitted,
                Received = dto.Received,
                Approved = dto.Approved,
                NotifyCreator = dto.NotifyCreator
            };
        }

        public static TranslationSetNotificationsDto ToDto(this TranslationSetNotifications model)
        {
            // Every field is written back unchanged, so ToModel followed by ToDto gives the same
            // values.
            return new TranslationSetNotificationsDto
            {
                Id = model.Id,
                Key = model.Key,
                SetKey = model.SetKey,
                Inherit = model.Inherit,
                Pending = model.Pending,
                Submitted = model.Submitted,
                Received = model.Received,
                Approved = model.Approved,
                NotifyCreator = model.NotifyCreator
            };
        }
    }
}
