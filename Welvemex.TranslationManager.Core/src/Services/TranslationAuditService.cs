/*
 * Records and reads audit events for translation jobs on top of the shared base service, which
 * receives the scope provider, repository and logger. AddEvent resolves a user name, stamps the
 * event with local time and passes it to the base Save. GetByJobId queries the audit repository
 * inside an auto-completing scope.
 */
using System;
using System.Collections.Generic;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Umbraco.Core.Logging;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Services
{
    public class TranslationAuditService : TranslationServiceBase<TranslationAuditItem>
    {
        private readonly IUserService userService;
        private readonly ITranslationAuditRepository auditRepository;


        public TranslationAuditService(IUserService userService, 
            IScopeProvider scopeProvider,
            ITranslationAuditRepository auditRepository,
            ILogger logger) : base(scopeProvider, auditRepository, logger)
        {
            this.userService = userService;
            this.auditRepository = auditRepository;            
        }

        public void AddEvent(int jobId, TranslationEventType eventType, string comment, int userId = -1)
        {
            // With the default userId of -1, or any id the user service finds no user for, the
            // name stays "Background".
            var username = "Background";
            var user = userService.GetUserById(userId);
            if (user != null)
            {
                username = user.Username;
            }

            var item = new TranslationAuditItem
            {
                JobId = jobId,
                EventDate = DateTime.Now,
                EventType = eventType,
                UserId = userId,
                Username = username,
                Comment = comment,
            };

            Save(item);
        }

        public IEnumerable<TranslationAuditItem> GetByJobId(int jobId)
        {
            // autoComplete: true completes the scope on dispose, so no explicit Complete call is
            // needed for this read.
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return auditRepository.GetByJobId(jobId);
            }
        }
    }
}
