// Stand-in for Microsoft.AspNet.SignalR, whose Owin packages no registry here serves: hubs and a
// hub context whose clients log each message they would push, with the client it was for.
using System;
using System.Dynamic;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub { }

    public interface IHubConnectionContext
    {
        dynamic All { get; }
        dynamic Client(string connectionId);
    }

    public interface IHubContext
    {
        IHubConnectionContext Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<THub>() where THub : Hub;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new LoggingConnectionManager();

        private class LoggingConnectionManager : IConnectionManager
        {
            public IHubContext GetHubContext<THub>() where THub : Hub => new HubContext(typeof(THub).Name);
        }

        private class HubContext : IHubContext, IHubConnectionContext
        {
            private readonly string hub;

            public HubContext(string hub)
            {
                this.hub = hub;
            }

            public IHubConnectionContext Clients => this;
            public dynamic All => new ClientProxy(hub, "all");
            public dynamic Client(string connectionId) => new ClientProxy(hub, connectionId);
        }

        /// <summary>Any method called on a client is a message to it: it is logged.</summary>
        private class ClientProxy : DynamicObject
        {
            private readonly string hub;
            private readonly string client;

            public ClientProxy(string hub, string client)
            {
                this.hub = hub;
                this.client = client;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Console.WriteLine("{0:HH:mm:ss} Hub   [{1}] {2} -> {3}: {4}", DateTime.Now, hub, binder.Name, client, JsonConvert.SerializeObject(args));
                result = null;
                return true;
            }
        }
    }
}
