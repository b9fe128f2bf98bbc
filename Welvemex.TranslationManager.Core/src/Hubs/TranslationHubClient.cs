/*
 * Pushes objects from server code to browsers connected to TranslationHub, outside any hub call.
 * It targets one connection id when one is given and otherwise sends to every connected client.
 */
using Microsoft.AspNet.SignalR;

namespace Welvemex.TranslationManager.Core.Hubs
{
    public class TranslationHubClient {

        private readonly IHubContext hubContext;
        private readonly string clientId;

        public TranslationHubClient(string clientId)
        {
            // The hub context comes from the global connection manager, which lets messages go out
            // without an active hub instance.
            hubContext = GlobalHost.ConnectionManager.GetHubContext<TranslationHub>();
            this.clientId = clientId;
        }

        public void SendMessage<TObject>(TObject item)
        {
            if (hubContext == null)
                return;

            if (!string.IsNullOrWhiteSpace(clientId))
            {
                // if the client is in this list - send them a private message
                dynamic client = hubContext.Clients.Client(clientId);
                if (client != null)
                {
                    // Add is resolved dynamically and invokes the client-side method of that name,
                    // passing item as its argument.
                    client.Add(item);
                    return;
                }
            }

            // otherwise generic message with all clients.
            hubContext.Clients.All.Add(item);

        }
    }
}
