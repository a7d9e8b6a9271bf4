// Stand-in for the app's backend: its HTTPS functions and blob store on 127.0.0.1, reached through a CONNECT proxy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObneLin.Server.Data;
using ObneLin.Server.Functions;

namespace ObneLin.Server
{
    public sealed class StandInServer : IAsyncDisposable
    {
        /// <summary>The certificate (and key) the server presents, beside the server's assembly.</summary>
        public static string CertificatePath => Path.Combine(AppContext.BaseDirectory, "certificate.pem");
        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        public State State { get; }
        public string SeedPath { get; }
        public int HttpsPort { get; private set; }
        public int ProxyPort => proxy.Port;
        public Uri ProxyUri => new Uri($"http://127.0.0.1:{ProxyPort}");

        /// <summary>Answers as the app reads them: DateTime as local time without offset ("2026-03-15T09:30:00").</summary>
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };

        WebApplication app;
        ConnectProxy proxy;
        readonly Canali canali = new Canali();

        StandInServer(string seedPath)
        {
            SeedPath = Path.GetFullPath(seedPath);
            State = State.Load(SeedPath);
            State.InviaAlCanale = canali.Invia;
        }

        /// <summary>Loads the seed (argument, else seed.json beside the assembly) and starts listening; port 0 = any free port.</summary>
        public static async Task<StandInServer> StartAsync(string seedPath = null, int port = 0, int proxyPort = 0)
        {
            var server = new StandInServer(string.IsNullOrEmpty(seedPath) ? DefaultSeedPath : seedPath);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            var certificate = X509Certificate2.CreateFromPemFile(CertificatePath);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            server.app = builder.Build();
            server.app.UseWebSockets();
            server.app.Run(server.Handle);
            await server.app.StartAsync();
            server.HttpsPort = new Uri(server.app.Urls.First()).Port;
            server.proxy = new ConnectProxy(proxyPort, server.HttpsPort);
            return server;
        }

        Task Handle(HttpContext ctx)
        {
            var path = ctx.Request.Path.Value ?? "";
            if (ctx.WebSockets.IsWebSocketRequest && path.Equals("/api/chat", StringComparison.OrdinalIgnoreCase))
                return canali.Servi(ctx);
            if (HttpMethods.IsPost(ctx.Request.Method) && path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                return CallFunction(ctx, path.Substring(5));
            if (HttpMethods.IsGet(ctx.Request.Method) || HttpMethods.IsHead(ctx.Request.Method))
                return BlobStore.Handle(ctx, State);
            Log($"{ctx.Request.Method} {path}: not served");
            ctx.Response.StatusCode = 404;
            return Task.CompletedTask;
        }

        async Task CallFunction(HttpContext ctx, string name)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            if (!Registry.Funzioni.TryGetValue(name, out var function))
            {
                Log($"POST {name} {Short(body)}: unknown function");
                ctx.Response.StatusCode = 404;
                return;
            }
            string answer, contentType = "text/plain; charset=utf-8";
            try
            {
                lock (State)
                {
                    var result = function(State, new Richiesta(body));
                    if (result is string text)
                        answer = text;
                    else
                    {
                        answer = JsonConvert.SerializeObject(result, Json);
                        contentType = "application/json; charset=utf-8";
                    }
                }
            }
            catch (Exception e)
            {
                Log($"POST {name} {Short(body)} -> error: {e}");
                ctx.Response.StatusCode = 500;
                await ctx.Response.WriteAsync(e.Message);
                return;
            }
            Log($"POST {name} {Short(body)} -> {Short(answer)}");
            ctx.Response.ContentType = contentType;
            await ctx.Response.WriteAsync(answer);
        }

        internal static void Log(string line) => Console.Out.WriteLine("[server] " + line);

        static string Short(string text)
        {
            text = text.Replace("\r", "").Replace("\n", " ");
            return text.Length <= 200 ? text : text.Substring(0, 200) + "…";
        }

        public async Task StopAsync()
        {
            proxy?.Stop();
            if (app != null)
            {
                await app.StopAsync();
                await app.DisposeAsync();
                app = null;
            }
        }

        public async ValueTask DisposeAsync() => await StopAsync();

        /// <summary>No console hooks: the program, not the library, decides when to stop.</summary>
        sealed class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
