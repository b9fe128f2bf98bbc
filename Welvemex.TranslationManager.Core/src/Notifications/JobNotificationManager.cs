/*
 * Sends email notifications when translation nodes are created and when jobs are submitted,
 * received or approved. Register hooks four handlers onto static events of the node and job
 * services. Each handler reads a semicolon-separated recipient setting, loads an HTML template
 * from the plugin's emails folder or a one-line fallback, and hands both to NotificationHelper.
 * The helper fills placeholders such as {serverName}, {date} and job or node details into the
 * template and sends one message with all recipients in Bcc. Both the replacements and the SSL
 * rewrite read server variables from the HttpContext passed in, which the handlers take from
 * HttpContext.Current.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using umbraco;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.IO;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Notifications
{
    public class JobNotificationManager
    {
        private readonly ILogger _logger;

        public JobNotificationManager(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Subscribes to static events, so the handlers stay attached for the life of the app
        /// domain. Each further call adds another set of handlers, and each event then sends one
        /// mail per subscription.
        /// </summary>
        public void Register()
        {
            TranslationNodeService.Creating += TranslationNodeService_Pending;
            TranslationJobService.Submitted += TranslationJobService_Submitted;
            TranslationJobService.Received += TranslationJobService_Received;
            TranslationJobService.Approved += TranslationJobService_Approved;
        }

        /// <summary>
        /// Wraps the single new node in a list so that the node-based overload can fill {nodes},
        /// {target} and {langId}. When the setting yields no recipients, the helper returns before
        /// building anything.
        /// </summary>
        private void TranslationNodeService_Pending(TranslationNodeEventArgs e)
        {
            var recipients = Providers.TranslateConfigHelper.GetCoreSetting("Notify/Pending", string.Empty);

            var emailTemplate = GetTemplate("pending");

            var helper = new NotificationHelper(HttpContext.Current);
            helper.SendMessage(recipients.ToDelimitedList(";"),
                                new System.Collections.Generic.List<Models.TranslationNode>() { e.Node }, "Pending Translations", emailTemplate);
        }

        private void TranslationJobService_Submitted(TranslationEventArgs e)
        {
            var recipients = Providers.TranslateConfigHelper.GetCoreSetting("Notify/Submitted", string.Empty);

            // The lambdas defer building the culture names until the logger decides to write a
            // debug entry; the target culture comes first, then the source.
            _logger.Debug<JobNotificationManager>("Job Submitted: {0} {1}", () => e.Job.TargetCulture.DisplayName, () => e.Job.SourceCulture.DisplayName);

            var emailTemplate = GetTemplate("submitted");

            var helper = new NotificationHelper(HttpContext.Current);
            helper.SendMessage(recipients.ToDelimitedList(";"),
                                job: e.Job, subject: "Job Submitted", template: emailTemplate);
        }

        private void TranslationJobService_Received(TranslationEventArgs e)
        {
            var recipients = Providers.TranslateConfigHelper.GetCoreSetting("Notify/Received", string.Empty);

            _logger.Debug<JobNotificationManager>("Job Received: {0} {1}", () => e.Job.TargetCulture.DisplayName, () => e.Job.SourceCulture.DisplayName);

            var emailTemplate = GetTemplate("received");
            var helper = new NotificationHelper(HttpContext.Current);
            helper.SendMessage(recipients.ToDelimitedList(";"),
                                job: e.Job, subject: "Job Received", template: emailTemplate);
        }

        private void TranslationJobService_Approved(TranslationEventArgs e)
        {
            var recipients = Providers.TranslateConfigHelper.GetCoreSetting("Notify/Approved", string.Empty);

            _logger.Debug<JobNotificationManager>("Job Approved: {0} {1}", () => e.Job.TargetCulture.DisplayName, () => e.Job.SourceCulture.DisplayName);

            var emailTemplate = GetTemplate("approved");

            var helper = new NotificationHelper(HttpContext.Current);
            helper.SendMessage(recipients.ToDelimitedList(";"),
                                job: e.Job, subject: "Job Approved", template: emailTemplate);
        }

        /// <summary>
        /// Resolves emails/{name}.html under the plugin's base path on disk, so that "approved"
        /// reads emails/approved.html. When that file is absent the short fallback below is used,
        /// so a missing template still produces a mail.
        /// </summary>
        private string GetTemplate(string name)
        {
            string path = IOHelper.MapPath(Translate.Views.AppPluginBase + "emails/" + name + ".html");

            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }

            // "{id}" is replaced by the job id; a pending mail has no job, so it stays literal there.
            return "<p>{id} " + name + "</p>";
        }
    }

    /// <summary>
    /// Builds message bodies from templates and sends them. The sender address comes from Umbraco's
    /// NotificationEmailAddress setting and also serves as the visible recipient.
    /// </summary>
    internal class NotificationHelper
    {
        private readonly string _from;

        private HttpContext _http;
        public NotificationHelper(HttpContext http)
        {
            _from = Umbraco.Core.Configuration.UmbracoConfig.For.UmbracoSettings().Content.NotificationEmailAddress;
            _http = http;
        }

        /// <summary>
        /// Node-based overload, which returns before any template work when there are no
        /// recipients.
        /// </summary>
        public void SendMessage(System.Collections.Generic.IEnumerable<string> recepients, System.Collections.Generic.IEnumerable<TranslationNode> nodes, string subject, string template)
        {
            if ((recepients == null) || (!recepients.Any()))
                return;

            var replacements = GetReplacements(nodes);

            var body = template.ReplaceMany(replacements);
            SendMessage(recepients, subject, body);
        }

        public void SendMessage(System.Collections.Generic.IEnumerable<string> recepients, TranslationJob job, string subject, string template)
        {
            if ((recepients == null) || (!recepients.Any()))
                return;

            var replacements = GetReplacements(job);

            var body = template.ReplaceMany(replacements);
            SendMessage(recepients, subject, body);
        }

        /// <summary>
        /// Puts the sender in both From and To and every real recipient in Bcc, so recipients do
        /// not see each other's addresses. SmtpClient takes its host and port from the
        /// application's mail configuration. Any exception, such as an invalid address or a failed
        /// send, is logged as a warning and swallowed, so a mail failure never reaches the service
        /// that raised the event.
        /// </summary>
        private void SendMessage(System.Collections.Generic.IEnumerable<string> recepients, string subject, string body)
        {
            try
            {
                System.Net.Mail.SmtpClient sc = new System.Net.Mail.SmtpClient();
                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage(_from, _from);

                foreach (var recepient in recepients)
                {
                    msg.Bcc.Add(recepient);
                }

                msg.Subject = subject;
                msg.Body = body;
                msg.IsBodyHtml = true;

                if (GlobalSettings.UseSSL)
                {
                    var _server = _http.Request.ServerVariables["SERVER_NAME"];
                    msg.Body = msg.Body.Replace(string.Format("http://{0}", _server), string.Format("https://{0}", _server));
                }

                sc.Send(msg);
            }
            catch (Exception ex)
            {
                LogHelper.Warn<NotificationHelper>("Failed to send notification: {0}", () => ex.Message);
            }
        }

        /// <summary>
        /// Adds job details to the core set. Dictionary.Add throws on a duplicate key, so a key
        /// added here must not repeat one from GetCoreReplacements.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> GetReplacements(TranslationJob job)
        {
            var replacements = GetCoreReplacements();
            replacements.Add("{id}", job.Id.ToString());
            replacements.Add("{jobname}", job.Name);
            replacements.Add("{source}", job.SourceCulture.DisplayName);
            replacements.Add("{target}", job.TargetCulture.DisplayName);
            replacements.Add("{nodes}", job.NodeCount.ToString());

            replacements.Add("{status}", job.Status.ToString());

            return replacements;
        }

        /// <summary>
        /// The count and culture come from the node list, and only the first node's culture is used
        /// for {target} and {langId}. An empty list leaves those placeholders unreplaced in the
        /// body.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> GetReplacements(System.Collections.Generic.IEnumerable<TranslationNode> Nodes)
        {
            var replacements = GetCoreReplacements();

            if (Nodes.Any())
            {
                replacements.Add("{nodes}", Nodes.Count().ToString());
                replacements.Add("{target}", Nodes.FirstOrDefault().Culture.DisplayName);
                replacements.Add("{langId}", Nodes.FirstOrDefault().Culture.Name);
            }

            return replacements;
        }

        /// <summary>
        /// For example, SERVER_NAME host with SERVER_PORT 8080 gives a {serverName} of host:8080,
        /// while port 80 or 443 gives just host. Date and time come from the server's local clock,
        /// with the time on a 12-hour clock.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> GetCoreReplacements()
        {
            var replacements = new System.Collections.Generic.Dictionary<string, string>();

            var _port = _http.Request.ServerVariables["SERVER_PORT"];
            var _server = _http.Request.ServerVariables["SERVER_NAME"];
            if ((_port != "80") && (_port != "443"))
            {
                _server = _server + ":" + _port;
            }

            replacements.Add("{serverName}", _server);
            replacements.Add("{date}", System.DateTime.Now.ToString("dd MMM yyy"));
            replacements.Add("{time}", System.DateTime.Now.ToString("hh:mm:ss"));
            return replacements;
        }
    }
}
