// Stand-in for the app's version and access-log server that AppInfoManager talks to:
//   GET  /generate_204               204, the connectivity check
//   GET  /api/version?name=APP       {"version": "...", "build": "yyyyMMddHHmmss"} from versions.json, 404 if unknown
//   POST /access_infos               keeps the posted form: one JSON line appended to access_log.jsonl, and printed
// Start: dotnet run --project stubs/VersionServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace VersionServer
{
    public static class Server
    {
        public class Release
        {
            public string version { get; set; }
            public string build { get; set; }
        }

        /// <summary>Builds the server; dataDir holds versions.json and gets access_log.jsonl.</summary>
        public static WebApplication Create(string[] args, string dataDir = null)
        {
            dataDir ??= AppContext.BaseDirectory;
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var logPath = Path.Combine(dataDir, "access_log.jsonl");
            var gate = new object();

            app.MapGet("/generate_204", () => Results.StatusCode(204));

            app.MapGet("/api/version", (string name) =>
            {
                var releases = JsonSerializer.Deserialize<Dictionary<string, Release>>(File.ReadAllText(Path.Combine(dataDir, "versions.json")));
                return name != null && releases.TryGetValue(name, out var release) ? Results.Json(release) : Results.NotFound();
            });

            app.MapPost("/access_infos", (HttpRequest request) =>
            {
                var form = request.Form.ToDictionary(f => f.Key, f => f.Value.ToString());
                form["received_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var line = JsonSerializer.Serialize(form);
                lock (gate) File.AppendAllText(logPath, line + Environment.NewLine);
                Console.WriteLine("access_info " + line);
                return Results.Json(form);
            }).DisableAntiforgery();

            return app;
        }

        public static void Main(string[] args) => Create(args).Run();
    }
}
