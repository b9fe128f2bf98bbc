/*
 * SignalR hub whose one method returns the server's local time as text.
 */
using System;
using Microsoft.AspNet.SignalR;

namespace Welvemex.TranslationManager.Core.Hubs
{
    public class TranslationManagerHub : Hub
    {
        public string GetTime()
        {
            return DateTime.Now.ToString();
        }
    }
}
