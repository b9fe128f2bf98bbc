// Stand-in for the Umbraco 8 host program: boots the site folder, then serves the back-office
// routes /umbraco/backoffice/{area}/{controller}/{action} on http://localhost:PORT through an
// HttpListener and Web API's HttpServer, until Ctrl+C or the end of its input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Dispatcher;
using Umbraco.Core.Composing;
using Umbraco.Core.Services;
using Umbraco.Web;
using Umbraco.Web.Mvc;

namespace UmbracoHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var siteFolder = args.Length > 0 ? args[0] : "site";
            var port = args.Length > 1 ? int.Parse(args[1]) : 8080;

            var site = Site.Boot(siteFolder);
            using (var server = new BackOfficeServer(site.Factory, port))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                Console.WriteLine("Listening on http://localhost:{0}/ (Ctrl+C or end of input stops)", port);
                stop.Wait();
            }
            site.Stop();
            Console.WriteLine("Stopped");
            return 0;
        }
    }

    /// <summary>Passes each request to Web API, as the signed-in back-office user.</summary>
    public class BackOfficeServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HttpMessageInvoker invoker;
        private readonly IUserService userService;

        public BackOfficeServer(Factory factory, int port)
        {
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("backoffice", "umbraco/backoffice/{area}/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            config.Services.Replace(typeof(IHttpControllerSelector), new PluginControllerSelector(config));
            config.DependencyResolver = new ContainerResolver(factory);
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            invoker = new HttpMessageInvoker(new HttpServer(config));
            userService = factory.GetInstance<IUserService>();
            ((Umbraco.Core.RuntimeState)factory.GetInstance<Umbraco.Core.IRuntimeState>()).ApplicationUrl = new Uri("http://localhost:" + port + "/");

            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                // The listener answers some requests itself (411 for a POST without a length).
                try { Handle(context); }
                catch (ObjectDisposedException) { }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var url = context.Request.Url;
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), url);
                if (context.Request.HasEntityBody)
                {
                    request.Content = new ByteArrayContent(ReadAll(context.Request.InputStream));
                    if (context.Request.ContentType != null)
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                }

                // As ASP.NET does: the request's own context, and the back-office user it is for.
                HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, url.GetLeftPart(UriPartial.Path), url.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
                var userName = context.Request.Headers["X-Umbraco-User"];
                UmbracoContext.Current = new UmbracoContext();
                // The user comes from the X-Umbraco-User header, or is the user with id -1 when
                // that header is absent; Umbraco itself reads the signed-in back-office user from
                // its authentication cookie.
                UmbracoContext.Current.Security.CurrentUser = userName == null ? userService.GetUserById(-1) : userService.GetByUsername(userName);

                var response = invoker.SendAsync(request, CancellationToken.None).Result;
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    var body = response.Content.ReadAsByteArrayAsync().Result;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                var body = System.Text.Encoding.UTF8.GetBytes(ex.ToString());
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            finally
            {
                Console.WriteLine("{0:HH:mm:ss} Http  {1} {2} -> {3}", DateTime.Now, context.Request.HttpMethod, url.PathAndQuery, context.Response.StatusCode);
                context.Response.Close();
                HttpContext.Current = null;
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }

    /// <summary>Finds a controller by its plug-in area and name.</summary>
    public class PluginControllerSelector : IHttpControllerSelector
    {
        private readonly Dictionary<string, HttpControllerDescriptor> controllers;

        public PluginControllerSelector(HttpConfiguration config)
        {
            // When two controllers share an area and name, this stub silently keeps the first one
            // found, whereas Web API's default selector throws for an ambiguous match.
            controllers = new TypeLoader().GetTypes<ApiController>()
                .Where(t => t.Name.EndsWith("Controller"))
                .GroupBy(t => Key(t.GetCustomAttribute<PluginControllerAttribute>()?.AreaName, t.Name.Substring(0, t.Name.Length - "Controller".Length)))
                .ToDictionary(g => g.Key, g => new HttpControllerDescriptor(config, g.First().Name, g.First()), StringComparer.OrdinalIgnoreCase);
        }

        private static string Key(string area, string name) => (area ?? "UmbracoApi") + "/" + name;

        public HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var values = request.GetRouteData().Values;
            if (controllers.TryGetValue(Key((string)values["area"], (string)values["controller"]), out var descriptor))
                return descriptor;
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        public IDictionary<string, HttpControllerDescriptor> GetControllerMapping() => controllers;
    }

    /// <summary>Makes controllers through the container, in a scope for each request.</summary>
    public class ContainerResolver : IDependencyResolver
    {
        private readonly LightInject.IServiceFactory factory;

        public ContainerResolver(Factory factory) : this(factory.Container) { }

        private ContainerResolver(LightInject.IServiceFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Only controllers are made through the container. Every other type gives null, and
        /// GetServices always gives none, so Web API falls back to its built-in defaults; Umbraco's
        /// LightInject resolver instead looks up any registered service.
        /// </summary>
        public object GetService(Type serviceType)
            => typeof(IHttpController).IsAssignableFrom(serviceType) ? factory.GetInstance(serviceType) : null;

        public IEnumerable<object> GetServices(Type serviceType) => Enumerable.Empty<object>();

        public IDependencyScope BeginScope() => new ContainerResolver(((LightInject.ServiceContainer)factory).BeginScope());

        public void Dispose() => (factory as LightInject.Scope)?.Dispose();
    }
}
