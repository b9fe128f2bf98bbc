/*
 * Forwards translation progress updates to the hub client it was built with. That client sends
 * each update to one connection or broadcasts it to every client.
 */
namespace Welvemex.TranslationManager.Core.Hubs
{
    public class ClientMessageHandler {

        private readonly TranslationHubClient hubClient;

        public ClientMessageHandler(TranslationHubClient hubClient)
        {
            this.hubClient = hubClient;
        }

        public void PostProgress(TranslationProgressMsg progress)
        {
            this.hubClient.SendMessage<TranslationProgressMsg>(progress);
        }
    }

}
