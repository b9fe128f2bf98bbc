using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using UmbracoHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welvemex.TranslationManager.Tests
{
    /// <summary>The host stand-in on a site folder, answering over HTTP as the back office calls it.</summary>
    public class TestHost : IDisposable
    {
        private readonly HttpClient client = new HttpClient();
        private Site site;
        private BackOfficeServer server;

        public TestHost(string folder = null)
        {
            Folder = folder ?? SiteFolder.Copy();
            Start();
        }

        public string Folder { get; }
        public int Port { get; private set; }

        private void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            site = Site.Boot(Folder);
            server = new BackOfficeServer(site.Factory, Port);
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public string Url(string path, string host = "localhost")
            => "http://" + host + ":" + Port + "/umbraco/backoffice/" + path;

        public JToken Get(string path, string host = "localhost")
            => Read(client.GetAsync(Url(path, host)).Result);

        public JToken Post(string path, object body = null, string host = "localhost")
            => Read(client.PostAsync(Url(path, host), new StringContent(JToken.FromObject(body ?? new { }).ToString(), Encoding.UTF8, "application/json")).Result);

        public JToken Delete(string path)
            => Read(client.DeleteAsync(Url(path)).Result);

        private static JToken Read(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        public void Dispose()
        {
            server?.Dispose();
            site?.Stop();
        }
    }
}
