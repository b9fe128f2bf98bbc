/*
 * Runs UmbracoHost.exe under mono on a site folder and a free loopback port, and sends JSON
 * requests to its back-office paths. Start returns when the process prints a line starting with
 * "Listening", when its output ends, or after 60 seconds. A background thread copies every output
 * line into Log. Dispose closes the process's input and waits for it to exit, and Restart runs
 * Dispose and then Start on the same folder. The assembly attribute keeps tests from running in
 * parallel.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welvemex.TranslationManager.Tests
{
    /// <summary>The host program on a site folder, answering over HTTP as the back office calls it.</summary>
    public class TestHost : IDisposable
    {
        private readonly HttpClient client = new HttpClient();
        private Process process;

        public TestHost(string folder = null)
        {
            Folder = folder ?? SiteFolder.Copy();
            Start();
        }

        public string Folder { get; }
        public int Port { get; private set; }
        public StringBuilder Log { get; } = new StringBuilder();

        private void Start()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped again so the host
            // process can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var info = new ProcessStartInfo("mono", "UmbracoHost.exe \"" + Folder + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // MONO_IOMAP=all makes Mono ignore case and backslashes in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // The reader thread appends under a lock on Log.
                    lock (Log) Log.AppendLine(line);
                    if (line.StartsWith("Listening")) ready.Set();
                }
                // Setting ready when the output ends lets Start return if the process exits before
                // it listens.
                ready.Set();
            }) { IsBackground = true }.Start();
            ready.Wait(60000);
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        /// <summary>
        /// host replaces the name in the URL, so tests can reach the same port as 127.0.0.1.
        /// </summary>
        public string Url(string path, string host = "localhost")
            => "http://" + host + ":" + Port + "/umbraco/backoffice/" + path;

        public JToken Get(string path, string host = "localhost", string user = null)
            => Send(new HttpRequestMessage(HttpMethod.Get, Url(path, host)), user);

        /// <summary>
        /// A null body is sent as an empty JSON object.
        /// </summary>
        public JToken Post(string path, object body = null, string host = "localhost", string user = null)
            => Send(new HttpRequestMessage(HttpMethod.Post, Url(path, host)) { Content = new StringContent(JToken.FromObject(body ?? new { }).ToString(), Encoding.UTF8, "application/json") }, user);

        private JToken Send(HttpRequestMessage request, string user)
        {
            // The user name travels in the X-Umbraco-User header; a null user sends no header.
            if (user != null) request.Headers.Add("X-Umbraco-User", user);
            return Read(client.SendAsync(request).Result);
        }

        public JToken Delete(string path)
            => Read(client.DeleteAsync(Url(path)).Result);

        private static JToken Read(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            // An empty body reads as null; any other body must be JSON.
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            // WaitForExit has no timeout, so Dispose blocks until the host ends.
            process.WaitForExit();
        }
    }
}
