/*
 * SignalR hub that browsers connect to; GetTime returns the server's local time as text.
 */
using System;

using Microsoft.AspNet.SignalR;

namespace Welvemex.TranslationManager.Core.Hubs
{
    public class TranslationHub : Hub {

        public string GetTime()
        {
            return DateTime.Now.ToString();
        }
    }
}
