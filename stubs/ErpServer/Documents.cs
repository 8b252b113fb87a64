// Stands in for the ERP server's file store and its document, list-query and internal-action
// services (_Html2PDF, _ReverseGeoCode, _OptimalRoute, _SyncTime).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp.ErpServer
{
    /// <summary>
    /// Works on the shared store's data folder and live rows. An upload waits in uploads/&lt;id&gt;
    /// until KeepUpload moves it to attachments/&lt;id&gt;. Document, Chart, _Html2PDF and
    /// _SyncTime without an address write their output into reports under a timestamped name and
    /// answer with its ../reports/ path, which Resolve maps back to a file. Pdf sets plain text
    /// lines only, turning characters above 255 into "?". The internal actions are worked out from
    /// store rows alone: a nearest-row Address, a nearest-first order of stops, and a sync-time
    /// mail that is only a file in an outbox folder.
    /// </summary>
    public class Documents
    {
        readonly Store store;

        public Documents(Store store)
        {
            this.store = store;
        }

        internal static ServerMessage message(string text, int ret = 0) => new ServerMessage { Message = text, ReturnValue = ret };

        internal static string input(ActionRequest req, string name) => req.InputFields?.FirstOrDefault(f => f.Name == name)?.Value;

        /// <summary>
        /// A value "{Name}" takes the input field Name of the request.
        /// </summary>
        internal static string fill(ActionRequest req, string value) => value.StartsWith("{") ? input(req, value.Trim('{', '}')) : value;

        /// <summary>
        /// A file the client uploads before its sync waits under the part name it was sent with,
        /// until the change that names that FileId moves it to the attachments.
        /// </summary>
        public void StoreUpload(string fileId, string fileName, Stream content)
        {
            var dir = Path.Combine(store.DataDir, "uploads", Path.GetFileName(fileId));
            Directory.CreateDirectory(dir);
            using (var f = File.Create(Path.Combine(dir, Path.GetFileName(fileName))))
                content.CopyTo(f);
        }

        /// <summary>
        /// Returns the server path ("../attachments/&lt;id&gt;/&lt;name&gt;") the record keeps,
        /// or null when no such upload arrived.
        /// </summary>
        public string KeepUpload(string fileId, string fileName)
        {
            fileId = Path.GetFileName(fileId);
            var src = Path.Combine(store.DataDir, "uploads", fileId);
            var dest = Path.Combine(store.DataDir, "attachments", fileId);
            if (Directory.Exists(src) && !Directory.Exists(dest))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                Directory.Move(src, dest);
            }
            var file = Directory.Exists(dest) ? Directory.GetFiles(dest).FirstOrDefault() : null;
            return file == null ? null : "../attachments/" + fileId + "/" + Path.GetFileName(file);
        }

        /// <summary>
        /// Maps a server file path to a file in the data directory, or else among the files
        /// shipped with the data set; null when there is none.
        /// </summary>
        public string Resolve(string serverPath)
        {
            var rel = (serverPath ?? "").Replace('\\', '/').TrimStart('.', '/');
            foreach (var root in new[] { store.DataDir, store.SetDir })
            {
                var full = Path.GetFullPath(Path.Combine(root, rel));
                if (full.StartsWith(Path.GetFullPath(root)) && File.Exists(full))
                    return full;
            }
            return null;
        }

        static string stamp() => DateTime.Now.ToString("yyyyMMddHHmmssfff");

        string save(string name, byte[] content)
        {
            var dir = Path.Combine(store.DataDir, "reports");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), content);
            return "../reports/" + name;
        }

        public string ActionTitle(string name) =>
            store.Live("Actions").Where(x => x.r.d[x.t.Col("ActionName")] == name).Select(x => x.r.d[x.t.Col("ActionTitle")]).FirstOrDefault() ?? name;

        static string cell(TableDef t, Row r, int i) => t.Cols[i].Type.sqlType() == "boolint" ? (r.d[i] == "1" ? "Yes" : "No") : r.d[i];

        static IEnumerable<int> shown(TableDef t) => Enumerable.Range(0, t.Cols.Count).Where(i => !t.Cols[i].IsDeletionMarker && !t.Cols[i].IsFK && !t.Cols[i].IsUrl);

        /// <summary>
        /// The record's fields and the rows of its child tables, as an HTML page and as a PDF;
        /// returns both server paths.
        /// </summary>
        public (string html, string pdf) Document(string title, TableDef t, Row r)
        {
            var lines = new List<string> { title, "" };
            var html = new StringBuilder($"<html><head><meta charset='utf-8'><title>{enc(title)}</title></head><body><h1>{enc(title)}</h1><table>");
            foreach (var i in shown(t))
            {
                lines.Add(t.Cols[i].Name + ": " + cell(t, r, i));
                html.Append($"<tr><th align='left'>{enc(t.Cols[i].Name)}</th><td>{enc(cell(t, r, i))}</td></tr>");
            }
            html.Append("</table>");
            foreach (var child in store.Set.Tables.Where(c => c.FatherName == t.Name && c.Fk >= 0))
            {
                var cols = shown(child).ToList();
                lines.Add("");
                lines.Add(child.Name);
                lines.Add(string.Join(" | ", cols.Select(i => child.Cols[i].Name)));
                html.Append($"<h2>{enc(child.Name)}</h2><table border='1'><tr>{string.Concat(cols.Select(i => "<th>" + enc(child.Cols[i].Name) + "</th>"))}</tr>");
                foreach (var (_, cr) in store.Live(child.Name).Where(x => x.r.d[child.Fk] == r.d[t.Pk]))
                {
                    lines.Add(string.Join(" | ", cols.Select(i => cell(child, cr, i))));
                    html.Append($"<tr>{string.Concat(cols.Select(i => "<td>" + enc(cell(child, cr, i)) + "</td>"))}</tr>");
                }
                html.Append("</table>");
            }
            html.Append("</body></html>");
            var name = $"{t.Name}-{r.d[t.Pk]}-{stamp()}";
            return (save(name + ".html", Encoding.UTF8.GetBytes(html.ToString())), save(name + ".pdf", Pdf(lines)));
        }

        static string enc(string s) => WebUtility.HtmlEncode(s ?? "");

        public static double Number(string s) => double.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        /// <summary>
        /// Sums one column per value of another, drawn as bars in an HTML page.
        /// </summary>
        public string Chart(string title, ActionDef a)
        {
            var t = store.Def(a.Table);
            var sums = store.Live(a.Table).GroupBy(x => x.r.d[t.Col(a.Group)] ?? "").Select(g => (g.Key, g.Sum(x => Number(x.r.d[t.Col(a.Sum)])))).OrderByDescending(x => x.Item2).ToList();
            var max = sums.Select(x => x.Item2).DefaultIfEmpty(1).Max();
            var html = new StringBuilder($"<html><head><meta charset='utf-8'></head><body><h3>{enc(title)}</h3>");
            foreach (var (k, v) in sums)
                html.Append($"<div>{enc(k)}: {v.ToString("0.##", CultureInfo.InvariantCulture)}</div><div style='background:#4a90d9;height:12px;width:{(int)(100 * v / (max > 0 ? max : 1))}%'></div>");
            return save($"chart-{stamp()}.html", Encoding.UTF8.GetBytes(html.Append("</body></html>").ToString()));
        }

        /// <summary>
        /// "@LQ/name": the live rows of the query's table that match its conditions ("{Field}"
        /// takes an input field of the request), as a tab-separated header, a vertical tab and one
        /// line per row.
        /// </summary>
        public ServerMessage ListQuery(string name, ActionRequest req)
        {
            if (!store.Set.ListQueries.TryGetValue(name, out var q) || store.Def(q.Table) == null)
                return message("Unknown list query " + name);
            var t = store.Def(q.Table);
            var rows = store.Live(q.Table).Where(x => q.Where.All(w => x.r.d[t.Col(w.Key)] == fill(req, w.Value)));
            var body = string.Concat(rows.Select(x => string.Join("\t", q.Columns.Select(c => (x.r.d[t.Col(c)] ?? "").Replace('\t', ' ').Replace('\n', ' '))) + "\n"));
            return message(string.Join("\t", q.Columns) + "\u000B" + body, 1);
        }

        public ServerMessage Internal(ConnDef conn, string name, string arg)
        {
            switch (name)
            {
                case "_Html2PDF": return html2Pdf(arg);
                case "_ReverseGeoCode": return reverseGeoCode(arg);
                case "_OptimalRoute": return optimalRoute(arg);
                case "_SyncTime": return syncTime(conn, arg);
            }
            return message("Unknown action " + name);
        }

        ServerMessage html2Pdf(string url)
        {
            const string att = "/attachment?filename=";
            string html = null;
            var path = url.Contains(att) ? Resolve(WebUtility.UrlDecode(url.Substring(url.IndexOf(att) + att.Length).Split('&')[0]))
                : url.StartsWith("http") ? null : Resolve(url);
            if (path != null)
                html = File.ReadAllText(path);
            else if (url.StartsWith("http"))
                using (var client = new HttpClient())
                    html = client.GetStringAsync(url).Result;
            if (html == null)
                return message("Can't read " + url);
            var text = WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(
                System.Text.RegularExpressions.Regex.Replace(html, @"<(br|/p|/tr|/h\d|/div|/li)[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase), "<[^>]*>", " "));
            var lines = text.Split('\n').Select(l => System.Text.RegularExpressions.Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0);
            return message(save($"page-{stamp()}.pdf", Pdf(lines)), 1);
        }

        static double[] coords(string arg)
        {
            var v = arg.Split('\t', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            return v.Take(v.Length / 2 * 2).ToArray();
        }

        static double distance(double lat1, double lon1, double lat2, double lon2)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 12742 * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// The address of the nearest place the company knows (a row with a position and an
        /// Address column).
        /// </summary>
        ServerMessage reverseGeoCode(string arg)
        {
            var p = coords(arg);
            if (p.Length < 2)
                return message("Wrong position " + arg);
            var best = store.Set.Tables.Where(t => t.Col("Address") >= 0 && t.Cols.Any(c => c.IsLatitude) && t.Cols.Any(c => c.IsLongitude))
                .SelectMany(t => store.Live(t.Name))
                .Select(x => (x.r.d[x.t.Col("Address")], distance(p[0], p[1], Number(x.r.d[x.t.Cols.FindIndex(c => c.IsLatitude)]), Number(x.r.d[x.t.Cols.FindIndex(c => c.IsLongitude)]))))
                .OrderBy(x => x.Item2).FirstOrDefault();
            return best.Item1 == null ? message("No address found") : message(best.Item1, 1);
        }

        /// <summary>
        /// The first two positions are the start and the end, the rest the stops. The stops are
        /// visited nearest-first; the answer is the route as an encoded polyline, a copyright and
        /// a warning text, and "stop:order" pairs.
        /// </summary>
        ServerMessage optimalRoute(string arg)
        {
            var p = coords(arg);
            if (p.Length < 6)
                return message("No stops to route");
            var left = Enumerable.Range(0, p.Length / 2 - 2).ToList();
            var order = new List<int>();
            double lat = p[0], lon = p[1];
            while (left.Count > 0)
            {
                var next = left.OrderBy(i => distance(lat, lon, p[4 + 2 * i], p[5 + 2 * i])).First();
                left.Remove(next);
                order.Add(next);
                lat = p[4 + 2 * next];
                lon = p[5 + 2 * next];
            }
            var route = new List<double> { p[0], p[1] };
            foreach (var i in order)
                route.AddRange(new[] { p[4 + 2 * i], p[5 + 2 * i] });
            route.AddRange(new[] { p[2], p[3] });
            var pairs = string.Join(":", order.Select((stop, pos) => stop + ":" + pos));
            return message(Polyline(route) + "\t\t\t" + pairs, 1);
        }

        /// <summary>
        /// The usual encoded-polyline form of lat,lon pairs (1e-5 degrees, zig-zag, 5-bit chunks).
        /// </summary>
        public static string Polyline(IList<double> latlon)
        {
            var sb = new StringBuilder();
            long plat = 0, plon = 0;
            for (int i = 0; i + 1 < latlon.Count; i += 2)
            {
                long la = (long)Math.Round(latlon[i] * 1e5), lo = (long)Math.Round(latlon[i + 1] * 1e5);
                foreach (var v in new[] { la - plat, lo - plon })
                {
                    var z = v < 0 ? ~(v << 1) : v << 1;
                    while (z >= 0x20)
                    {
                        sb.Append((char)((0x20 | (z & 0x1f)) + 63));
                        z >>= 5;
                    }
                    sb.Append((char)(z + 63));
                }
                plat = la;
                plon = lo;
            }
            return sb.ToString();
        }

        /// <summary>
        /// This connection's syncs as an HTML table: a server file to show, or a mail put in the
        /// outbox folder when an address is given.
        /// </summary>
        ServerMessage syncTime(ConnDef conn, string email)
        {
            var html = new StringBuilder("<html><head><meta charset='utf-8'></head><body><table border='1'><tr><th>Start</th><th>ms</th><th>Changes</th><th>Rows</th><th>Kind</th><th>Action</th></tr>");
            foreach (var l in store.St.SyncLog.Select(l => l.Split('\t')).Where(l => l[0] == conn.Id))
                html.Append("<tr>" + string.Concat(l.Skip(1).Select(c => "<td>" + enc(c) + "</td>")) + "</tr>");
            var bytes = Encoding.UTF8.GetBytes(html.Append("</table></body></html>").ToString());
            var name = $"synctime-{conn.Id}-{stamp()}.html";
            if (string.IsNullOrEmpty(email))
                return message(save(name, bytes), 1);
            var outbox = Path.Combine(store.DataDir, "outbox");
            Directory.CreateDirectory(outbox);
            File.WriteAllBytes(Path.Combine(outbox, email + "-" + name), bytes);
            return message("The sync time report was sent to " + email);
        }

        /// <summary>
        /// A plain PDF 1.4 of text lines in Helvetica, 50 lines an A4 page.
        /// </summary>
        public static byte[] Pdf(IEnumerable<string> lines)
        {
            var pages = lines.Select((l, i) => (l, i)).GroupBy(x => x.i / 50).Select(g => g.Select(x => x.l).ToList()).ToList();
            if (pages.Count == 0)
                pages.Add(new List<string>());
            var objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = "BT /F1 11 Tf 50 806 Td 14 TL\n" + string.Concat(pages[i].Select(l =>
                    "(" + new string((l ?? "").Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n")) + "ET";
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objs.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(sb.Length);
                sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            var xref = sb.Length;
            sb.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
                sb.Append(o.ToString("D10") + " 00000 n \n");
            sb.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(sb.ToString());
        }
    }
}
