// Stand-in for an ASP.NET SignalR 2 hub server: long polling only; records each hub call.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace SignalrHub
{
    public class HubServer
    {
        private WebApplication _app;

        public ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

        public async Task<string> Start()
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            _app = builder.Build();
            _app.Urls.Add("http://127.0.0.1:0");
            _app.Map("/signalr/{action}", Handle);
            await _app.StartAsync();
            return _app.Urls.First() + "/";
        }

        public Task Stop()
        {
            return _app.StopAsync();
        }

        private async Task Handle(HttpContext context)
        {
            object reply = new { };
            switch (context.Request.RouteValues["action"])
            {
                case "negotiate":
                    reply = new { ConnectionToken = "1", ProtocolVersion = "1.5" };
                    break;
                // Any transport other than long polling gets a 400 here, unlike SignalR 2, which
                // also serves WebSockets and server-sent events.
                case "connect" when context.Request.Query["transport"] != "longPolling":
                    context.Response.StatusCode = 400;
                    break;
                case "connect":
                    reply = new { C = "1", S = 1, M = new object[0] };
                    break;
                case "start":
                    reply = new { Response = "started" };
                    break;
                case "poll":
                    await Task.Delay(3000, context.RequestAborted).ContinueWith(_ => { });
                    reply = new { C = "1", M = new object[0] };
                    break;
                case "send":
                    var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                    var call = JsonDocument.Parse(WebUtility.UrlDecode(body.Substring(5))).RootElement;
                    // The call is only recorded as text and no hub method runs, unlike SignalR 2,
                    // which invokes it.
                    Calls.Enqueue($"{call.GetProperty("H")}.{call.GetProperty("M")}({string.Join(",", call.GetProperty("A").EnumerateArray())})");
                    reply = new { I = call.GetProperty("I").GetString() };
                    break;
            }
            await context.Response.WriteAsync(JsonSerializer.Serialize(reply));
        }
    }
}
