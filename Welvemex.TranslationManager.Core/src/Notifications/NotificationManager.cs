/*
 * Sends HTML notification emails when translation nodes are created and when jobs are submitted,
 * approved or received. Register hooks its handlers to static service events; each handler finds
 * recipients for the set, loads the event's HTML template, fills its {placeholder} tokens and
 * sends one message. Recipients come from the set's own notification settings, or from the global
 * Notify settings when the set has none or inherits. Exceptions raised while building or sending
 * the message inside SendEmail are logged as warnings.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;
using Umbraco.Core.Services;
using Umbraco.Core.IO;

namespace Welvemex.TranslationManager.Core.Notifications
{
    public class NotificationManager
    {
        private readonly IProfilingLogger logger;
        private readonly IRuntimeState runtimeState;
        private readonly IUserService userService;
        private readonly TranslationSetService setService;

        public NotificationManager(IProfilingLogger logger,
            IRuntimeState runtimeState,
            IUserService userService,
            TranslationSetService setService)
        {
            this.logger = logger;
            this.runtimeState = runtimeState;
            this.userService = userService;
            this.setService = setService;
        }

        /// <summary>
        /// Each call adds another handler to the static events, so calling it twice sends every
        /// email twice; nothing here unsubscribes.
        /// </summary>
        public void Register()
        {
            TranslationNodeService.Creating += TranslationNodeService_Creating;
            TranslationJobService.Approved += TranslationJobService_Approved;
            TranslationJobService.Received += TranslationJobService_Received;
            TranslationJobService.Submitted += TranslationJobService_Submitted;
        }

        /// <summary>
        /// Uses the set's Pending recipients and node-level replacements for a one-node list, so
        /// {nodes} is always "1".
        /// </summary>
        private void TranslationNodeService_Creating(TranslationNodeEventArgs e)
        {
            var emails = GetEmailAddresses(e.Node.SetKey, "Pending");
            if (string.IsNullOrWhiteSpace(emails)) return;

            string template = GetTemplate("Pending");
            var replacements = GetReplacements(new List<TranslationNode>() { e.Node });
            var body = template.ReplaceMany(replacements);

            SendEmail(emails, "Pending translations", body);
        }

        #region job events 
        private void TranslationJobService_Approved(TranslationEventArgs e)
        {
            SendJobEmail(e.Job, "Approved");
        }

        private void TranslationJobService_Received(TranslationEventArgs e)
        {
            string extraEmail = string.Empty;

            var notifySettings = setService.GetNofifySettings(e.Job.SetKey);

            // The creator is added when the set has no notification settings or has NotifyCreator
            // on; a UserId of 0 or an unknown user adds nobody.
            if (notifySettings == null || notifySettings.NotifyCreator)
            {
                if (e.Job.UserId != 0)
                {
                    var user = userService.GetUserById(e.Job.UserId);
                    if (user != null)
                        extraEmail = user.Email;
                }
            }

            SendJobEmail(e.Job, "Received", extraEmail);
        }

        private void TranslationJobService_Submitted(TranslationEventArgs e)
        {
            SendJobEmail(e.Job, "Submitted");
        }
        #endregion

        /// <summary>
        /// Shared by the three job events: eventName picks the recipient list and the template file
        /// and forms the subject, e.g. "Approved" gives "Approved Translations".
        /// </summary>
        private void SendJobEmail(TranslationJob job, string eventName, string authorEmail = null)
        {
            var emailList = GetEmailAddresses(job.SetKey, eventName);

            // Joins with ';' even when the list is null or empty, e.g. null plus "a@b" gives
            // ";a@b", which still passes the empty check below.
            if (!string.IsNullOrWhiteSpace(authorEmail))
            {
                emailList = emailList + ";" + authorEmail;
            }

            if (string.IsNullOrWhiteSpace(emailList)) return;

            string template = GetTemplate(eventName);
            var replacements = GetReplacements(job);
            var emailBody = template.ReplaceMany(replacements);

            SendEmail(emailList, eventName + " Translations", emailBody);
        }

        /// <summary>
        /// Returns a ';'-separated recipient string; a set's own value may be null, which callers
        /// treat as empty, and an unmatched event name yields empty.
        /// </summary>
        private string GetEmailAddresses(Guid setKey, string eventName)
        {
            var notifySettings = setService.GetNofifySettings(setKey);
            // A missing settings record or Inherit reads the global setting "Notify/<event>",
            // defaulting to an empty string.
            if (notifySettings == null || notifySettings.Inherit)
            {
                return Umbraco.Core.Composing.Current.Configs.Translate().GetCoreSetting("Notify/" + eventName, string.Empty);
            }
            else
            {
                switch (eventName)
                {
                    case ("Pending"):
                        return notifySettings.Pending;
                    case ("Submitted"):
                        return notifySettings.Submitted;
                    case ("Approved"):
                        return notifySettings.Approved;
                    case ("Received"):
                        return notifySettings.Received;
                }
            }

            return string.Empty;
        }
        
        private string GetTemplate(string eventName)
        {
            // Maps a virtual path such as <base>emails/Received.html to disk, giving each event
            // its own template file.
            var templatePath = IOHelper.MapPath(Translate.Views.AppPluginBase + "emails/" + eventName + ".html");

            // Without the file a one-line fallback is used, e.g. "<p>{id} Approved</p>", whose
            // {id} is filled for job events.
            if (File.Exists(templatePath))
                return File.ReadAllText(templatePath);
            else
                return "<p>{id} " + eventName + "</p>";
        }

        /// <summary>
        /// All exceptions are caught and logged here, so a mail failure does not propagate back
        /// into the raising service.
        /// </summary>
        private void SendEmail(string emails, string subject, string body)
        {
            try
            {
                var emailFrom = Umbraco.Core.Composing.Current.Configs.Settings().Content.NotificationEmailAddress;

                // The notification address is both sender and To recipient; real recipients go in
                // Bcc so they do not see each other.
                MailMessage message = new MailMessage(emailFrom, emailFrom);

                message.Subject = subject;
                message.IsBodyHtml = true;
                message.Body = body;

                foreach (var e in emails.ToDelimitedList(";"))
                {
                    message.Bcc.Add(e);
                }

                EmailSender sender = new EmailSender();
                sender.Send(message);
            }
            catch (Exception ex)
            {
                logger.Warn<NotificationManager>("Error Sending Email {0}", ex.Message);
            }
        }

        #region replacements
        private IDictionary<string, string> GetReplacements(TranslationJob job)
        {
            var repacements = GetCoreReplacements();

            repacements.Add("{id}", job.Id.ToString());
            repacements.Add("{jobname}", job.Name);
            repacements.Add("{source}", job.SourceCulture.DisplayName);
            repacements.Add("{target}", job.TargetCulture.DisplayName);
            repacements.Add("{status}", job.Status.ToString());

            int count = job.NodeCount;
            // NodeCount wins when non-zero; otherwise loaded Nodes are counted, e.g. NodeCount 0
            // with 3 nodes gives "3" and no list gives "0".
            if (count == 0) count = job.Nodes != null ? job.Nodes.Count() : 0;

            repacements.Add("{nodes}", count.ToString());

            return repacements;
        }

        /// <summary>
        /// {target} and {langId} come from the first node's culture; an empty sequence adds only
        /// the core tokens.
        /// </summary>
        private IDictionary<string, string> GetReplacements(IEnumerable<TranslationNode> nodes)
        {
            var replacements = GetCoreReplacements();
            if (nodes.Any())
            {
                replacements.Add("{nodes}", nodes.Count().ToString());
                replacements.Add("{target}", nodes.FirstOrDefault().Culture.DisplayName);
                replacements.Add("{langId}", nodes.FirstOrDefault().Culture.Name.ToString());
            }

            return replacements;
        }


        private IDictionary<string, string> GetCoreReplacements()
        {
            // Uses local server time; hh is the 12-hour hour and the time string has no AM/PM
            // marker.
            return new Dictionary<string, string>()
            {
                // related to system. 
                { "{serverName}", runtimeState.ApplicationUrl.AbsoluteUri },
                { "{date}", DateTime.Now.ToString("dd MMM yyy")},
                { "{time}", DateTime.Now.ToString("hh:mm:ss")}
            };
        }

        #endregion
    }
}
