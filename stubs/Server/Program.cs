// Stand-in for the far side of the agent and the console: its SOAP web service (/ws, with GET /state and /admin on the
// same port), its HTTPS push registration endpoint (api port), its TLS control channel (cc port) and its tunnel to
// stand-in devices (tunnel port), on 127.0.0.1, logging each request it serves.
// Usage: Server --ws-port 5000 --api-port 5001 --cc-port 5002 --tunnel-port 5003 [--tunnel-cert self-signed]
// [--data data.json]; port 0 binds a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using DorlaRix.Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SoapCore;

namespace Server
{
    public sealed class ServerHost : IDisposable
    {
        private readonly WebApplication app;

        internal ServerHost(WebApplication app, ServerState state)
        {
            this.app = app;
            State = state;
        }

        /// <summary>The bound port of each port option, e.g. Ports["ws-port"].</summary>
        public Dictionary<string, int> Ports { get; } = new Dictionary<string, int>();

        public ServerState State { get; }

        /// <summary>The web service address as the settings hold it.</summary>
        public string WebServiceAddress { get { return "http://127.0.0.1:" + Ports["ws-port"] + "/ws"; } }

        /// <summary>The push api server as host:port.</summary>
        public string ApiServer { get { return "127.0.0.1:" + Ports["api-port"]; } }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        internal ControlChannel ControlChannel { get; set; }

        internal SecureTunnel Tunnel { get; set; }

        public void Dispose()
        {
            ControlChannel?.Dispose();
            Tunnel?.Dispose();
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (ServerHost host = Start(args))
            {
                Console.WriteLine("listening " + string.Join(" ", host.Ports.Select(p => p.Key + "=" + p.Value)));
                host.WaitForShutdown();
            }
        }

        public static ServerHost Start(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            Func<string, int> port = name => options.ContainsKey(name) ? int.Parse(options[name]) : 0;
            string dir = AppContext.BaseDirectory;
            ServerState state = ServerState.Load(options.ContainsKey("data") ? options["data"] : Path.Combine(dir, "data.json"));
            X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "certs", "localhost.crt"), Path.Combine(dir, "certs", "localhost.key"));

            var listeners = new Dictionary<string, ListenOptions>();
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir });
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("SoapCore", LogLevel.None);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, port("ws-port"), l => listeners["ws-port"] = l);
                kestrel.Listen(IPAddress.Loopback, port("api-port"), l => { listeners["api-port"] = l; l.UseHttps(certificate); });
            });
            builder.Services.AddSoapCore();
            builder.Services.AddHttpContextAccessor();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.IncludeFields = true);
            builder.Services.AddSingleton(state);
            builder.Services.AddScoped<IAlveNixService, WebService>();

            WebApplication app = builder.Build();
            var host = new ServerHost(app, state);
            app.MapWhen(c => c.Connection.LocalPort == host.Ports["api-port"], api => api.Run(c => Register(c, state)));
            ((IApplicationBuilder)app).UseSoapEndpoint<IAlveNixService>("/ws", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
            app.MapGet("/state", () => { lock (state) { return Results.Text(JsonSerializer.Serialize(state.Recorded(), ServerState.Json), "application/json"); } });
            app.MapPost("/admin/resolve", (string uid) => Admin("resolve " + uid, state, () => state.alerts.First(a => a.uid == uid).resolved = true));
            app.MapPost("/admin/alert", (StoredAlert alert) => Admin("alert " + alert.uid, state, () => state.alerts.Add(alert)));

            app.StartAsync().GetAwaiter().GetResult();
            host.ControlChannel = new ControlChannel(port("cc-port"), certificate, state, () => host.WebServiceAddress);
            host.Ports["cc-port"] = host.ControlChannel.Port;
            host.Tunnel = new SecureTunnel(port("tunnel-port"), options.ContainsKey("tunnel-cert") && options["tunnel-cert"] == "self-signed" ? null : certificate, state);
            host.Ports["tunnel-port"] = host.Tunnel.Port;
            // By name: Device takes a tunnel at 127.0.0.1 to be the web service's host and port.
            state.secureTunnelAddress = "localhost:" + host.Tunnel.Port;
            foreach (var listener in listeners)
            {
                host.Ports[listener.Key] = listener.Value.IPEndPoint.Port;
            }

            return host;
        }

        private static IResult Admin(string request, ServerState state, Action change)
        {
            Console.WriteLine("admin " + request);
            lock (state)
            {
                change();
            }

            return Results.Text("ok");
        }

        // POST /api/application/register with the text os=..&ok=..&token=.. (sent as it is, not URL-encoded).
        private static async Task Register(HttpContext context, ServerState state)
        {
            if (context.Request.Method != "POST" || context.Request.Path != "/api/application/register")
            {
                Console.WriteLine("api {0} {1} not found", context.Request.Method, context.Request.Path);
                context.Response.StatusCode = 404;
                return;
            }

            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            Dictionary<string, string> fields = body.Split('&').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : string.Empty);
            Console.WriteLine("api register " + body);
            lock (state)
            {
                state.pushRegistrations.Add(fields);
            }

            await context.Response.WriteAsync("registered " + (fields.ContainsKey("os") ? fields["os"] : string.Empty));
        }
    }
}
