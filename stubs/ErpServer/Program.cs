// Stands in for the vendor portal and the ERP application server the app talks to (neither can be
// had here), for the card company's payment page and for the single sign-on provider (SignIn.cs):
// one local HTTP service that answers the portal calls and the ERP calls of notes/protocol.md from
// its own data files. Start it with
// --port N (or --urls URL); --data DIR names the folder it keeps its data in (default run-data
// beside the program) and --dataset FILE the data set it is seeded from (default
// data/dataset.json beside the program).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp.ErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var port = builder.Configuration["port"];
            if (!string.IsNullOrEmpty(port) || string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:" + (port ?? "5080"));
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(o => o.ValueLengthLimit = int.MaxValue);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new Store(builder.Configuration["dataset"] ?? Path.Combine(AppContext.BaseDirectory, "data", "dataset.json"),
                Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "run-data")));
            var docs = new Documents(store);
            var erp = new Erp(store, docs);
            var portal = new Portal(store);
            var signIn = new SignIn(store);
            var app = builder.Build();

            // The portal hands out each connection's ERP address as
            // <server>/<customer>/PriraLixService.svc, and the app opens its test page at
            // <server>/<customer>/testcomm.html: that prefix is taken off here (the customer is
            // kept in the request's items), so the endpoints below answer under it as at the root.
            app.Use((ctx, next) =>
            {
                var m = Regex.Match(ctx.Request.Path.Value ?? "", @"^/([^/]+)(/PriraLixService\.svc)?(/.*)$");
                if (m.Success && (m.Groups[2].Success || m.Groups[3].Value == "/testcomm.html"))
                {
                    ctx.Items["customer"] = m.Groups[1].Value;
                    ctx.Request.PathBase = ctx.Request.PathBase.Add("/" + m.Groups[1].Value + m.Groups[2].Value);
                    ctx.Request.Path = m.Groups[3].Value;
                }
                return next();
            });
            app.UseRouting();
            app.MapPost("/getconnections", async (HttpRequest r) => json(portal.Connections(await body(r), baseUrl(r), false)));
            app.MapPost("/reloadconnections", async (HttpRequest r) => json(portal.Connections(await body(r), baseUrl(r), true)));
            // The body is the JSON string "<app>\t<platform>\t<device id>": the data set's version
            // of that app for that platform, or null when it has none.
            app.MapPost("/checkversion", async (HttpRequest r) =>
            {
                var ask = (JsonConvert.DeserializeObject<string>(await body(r)) ?? "").Split('\t');
                var v = store.Set.Versions.FirstOrDefault(v => ask.Length > 1 && v.App == ask[0] && v.Platform == ask[1]);
                return json(v == null ? "null" : JsonConvert.SerializeObject(new { v.Name, v.Date, v.Url }));
            });
            app.MapPost("/bugreport", async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                var dir = Directory.CreateDirectory(Path.Combine(store.DataDir, "bugreports")).FullName;
                foreach (var f in form.Files)
                    using (var s = File.Create(Path.Combine(dir, Path.GetFileName(f.Name) + "-" + Path.GetFileName(f.FileName) + ".gz")))
                        await f.CopyToAsync(s);
                if (form.ContainsKey("DeviceId"))
                    File.AppendAllText(Path.Combine(dir, "devices.txt"), DateTime.Now.ToString("s") + "\t" + form["DeviceId"] + "\n");
                return Results.Text("OK");
            });

            // The file the app's network check downloads to time the line: a megabyte of text.
            var download = new string('0', 1 << 20);
            app.MapGet("/docs/download.txt", () => Results.Text(download));
            // The page the network check opens in the browser: it answers when the customer's
            // address is reached.
            app.MapGet("/testcomm.html", (HttpRequest r) => Results.Content("<html><body>Communication test: customer "
                + System.Net.WebUtility.HtmlEncode(r.HttpContext.Items["customer"] as string ?? "") + " reached ERP server " + store.Set.ServerVersion + "</body></html>", "text/html"));
            app.MapPost("/validate", async (HttpRequest r) => json(JsonConvert.SerializeObject(erp.Validate(SyncData.fromJson(await body(r)), bearer(r)))));
            app.MapPost("/sync", async (HttpRequest r) =>
            {
                string text;
                if (r.HasFormContentType)
                {
                    var form = await r.ReadFormAsync();
                    // A request with file parts only is an upload ahead of the sync: an empty
                    // answer means it was taken.
                    if (!form.ContainsKey("json"))
                    {
                        foreach (var f in form.Files)
                            using (var s = f.OpenReadStream())
                                docs.StoreUpload(f.Name, f.FileName, s);
                        return json("");
                    }
                    text = form["json"];
                }
                else
                    text = await body(r);
                var sd = SyncData.fromJson(text);
                return json((sd == null ? SyncData.AddError("The request holds no sync data") : erp.Sync(sd, baseUrl(r), bearer(r))).toJson());
            });
            // The single sign-on provider of the connections that have one (SignIn).
            app.MapGet("/.well-known/openid-configuration", (HttpRequest r) => json(SignIn.Discovery(baseUrl(r))));
            app.MapGet("/authorize", (HttpRequest r) => signIn.Authorize(r.Query) is string back ? Results.Redirect(back) : Results.BadRequest());
            app.MapPost("/token", async (HttpRequest r) => signIn.Token(await r.ReadFormAsync()) is string tokens ? json(tokens)
                : Results.Content("{\"error\":\"invalid_grant\"}", "application/json", statusCode: 400));
            // The card company's payment page, a billing service: it answers unpaid (cancelling
            // goes on to its fail.html); only a test's own call goes on to ok.html with a transaction.
            app.MapGet("/payment", (HttpRequest r) => Results.Content("<html><body>"
                + $"<a href='{baseUrl(r)}/payment/fail.html'>Cancel</a></body></html>", "text/html"));
            var types = new FileExtensionContentTypeProvider();
            app.MapGet("/attachment", (HttpRequest r) =>
            {
                var path = docs.Resolve(r.Query["filename"]);
                if (path == null)
                    return Results.Text("File does not exist: " + r.Query["filename"], "text/plain", statusCode: 404);
                return Results.File(path, types.TryGetContentType(path, out var type) ? type : "application/octet-stream");
            });
            app.Run();
        }

        static async Task<string> body(HttpRequest r)
        {
            using (var reader = new StreamReader(r.Body))
                return await reader.ReadToEndAsync();
        }

        static string bearer(HttpRequest r) => r.Headers.Authorization.ToString() is string h && h.StartsWith("Bearer ") ? h.Substring(7) : null;

        static string baseUrl(HttpRequest r) => r.Scheme + "://" + r.Host + r.PathBase;

        static IResult json(string text) => Results.Content(text, "application/json; charset=utf-8");
    }
}
