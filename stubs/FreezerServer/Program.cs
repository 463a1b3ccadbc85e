// Stands in for the FreezerReader backend: one route per RestCommands name under /api, state in memory seeded from seed.json.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace FreezerServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var api = new Api(State.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));

            app.Run(async context =>
            {
                // raw target: keeps an escaped '/' inside an argument
                string target = context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
                string[] segments = target.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                var body = new MemoryStream();
                await context.Request.Body.CopyToAsync(body);
                object answer = segments.Length >= 2 && segments[0] == "api"
                    ? api.Handle(context.Request.Method, segments[1], segments.Skip(2).ToArray(), context.Request.Headers["token"].ToString(), body.ToArray())
                    : null;
                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(answer));
            });
            app.Run();
        }
    }
}
