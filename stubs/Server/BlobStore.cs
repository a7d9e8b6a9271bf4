// Stand-in for the app's blob storage (storage.example, mediastorage.example): files under the seed's blob folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using ObneLin.Server.Data;

namespace ObneLin.Server
{
    /// <summary>GET/HEAD /&lt;container&gt;/&lt;blob&gt; (what the Azure client's ExistsAsync and image loaders ask) and
    /// GET /&lt;container&gt;?restype=container&amp;comp=list[&amp;prefix=..][&amp;delimiter=/] in the Azure XML format. The SAS is ignored.</summary>
    static class BlobStore
    {
        public static async Task Handle(HttpContext ctx, State state)
        {
            var path = (ctx.Request.Path.Value ?? "").TrimStart('/');
            var slash = path.IndexOf('/');
            var container = slash < 0 ? path : path.Substring(0, slash);
            var blob = slash < 0 ? "" : path.Substring(slash + 1);
            var folder = Path.Combine(state.CartellaBlobCompleta, container);
            var query = ctx.Request.Query;
            string answer;

            if (blob == "" && query["restype"] == "container")
            {
                if (container == "" || !Directory.Exists(folder))
                    answer = NotFound(ctx, "ContainerNotFound");
                else if (query["comp"] == "list")
                    answer = await List(ctx, folder, container, query["prefix"].ToString(), query["delimiter"].ToString());
                else
                    answer = "200 container";
            }
            else if (blob != "" && File.Exists(Path.Combine(folder, blob)))
            {
                var file = new FileInfo(Path.Combine(folder, blob));
                var headers = ctx.Response.Headers;
                ctx.Response.ContentType = ContentType(file.Name);
                ctx.Response.ContentLength = file.Length;
                headers["Last-Modified"] = file.LastWriteTimeUtc.ToString("R");
                headers["ETag"] = ETag(file);
                headers["x-ms-creation-time"] = file.LastWriteTimeUtc.ToString("R");
                headers["x-ms-blob-type"] = "BlockBlob";
                headers["Accept-Ranges"] = "bytes";
                // A Range header is not honoured here: GET always sends the whole file with status
                // 200, unlike Azure Blob Storage, which answers a valid range with 206 and only
                // those bytes, as the Accept-Ranges header above announces.
                if (HttpMethods.IsGet(ctx.Request.Method))
                    await ctx.Response.SendFileAsync(file.FullName);
                answer = "200 " + file.Length + " bytes";
            }
            else
                answer = NotFound(ctx, "BlobNotFound");

            StandInServer.Log($"{ctx.Request.Method} {ctx.Request.Host.Host}{ctx.Request.Path}{Listing(query)} -> {answer}");
        }

        static string Listing(IQueryCollection query) =>
            query["comp"] == "list" ? $"?list prefix={query["prefix"]} delimiter={query["delimiter"]}" : "";

        static string NotFound(HttpContext ctx, string code)
        {
            // The 404 has no body here, unlike Azure, which also sends an XML error document with
            // Code and Message on GET.
            ctx.Response.StatusCode = 404;
            ctx.Response.Headers["x-ms-error-code"] = code;
            return "404 " + code;
        }

        static async Task<string> List(HttpContext ctx, string folder, string container, string prefix, string delimiter)
        {
            var names = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(folder, f).Replace(Path.DirectorySeparatorChar, '/'))
                .Where(n => n.StartsWith(prefix, StringComparison.Ordinal))
                .OrderBy(n => n, StringComparer.Ordinal).ToList();
            var items = new XElement("Blobs");
            string lastPrefix = null;
            foreach (var name in names)
            {
                var cut = delimiter == "" ? -1 : name.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal);
                if (cut >= 0)
                {
                    var folderName = name.Substring(0, cut + delimiter.Length);
                    if (folderName != lastPrefix)
                        items.Add(new XElement("BlobPrefix", new XElement("Name", folderName)));
                    lastPrefix = folderName;
                    continue;
                }
                var file = new FileInfo(Path.Combine(folder, name));
                items.Add(new XElement("Blob",
                    new XElement("Name", name),
                    new XElement("Properties",
                        new XElement("Creation-Time", file.LastWriteTimeUtc.ToString("R")),
                        new XElement("Last-Modified", file.LastWriteTimeUtc.ToString("R")),
                        new XElement("Etag", ETag(file)),
                        new XElement("Content-Length", file.Length),
                        new XElement("Content-Type", ContentType(name)),
                        new XElement("BlobType", "BlockBlob"))));
            }
            // The listing is a single page: NextMarker stays empty and the marker and maxresults
            // parameters are ignored, while Azure returns at most 5000 entries per page and a
            // marker for the rest.
            var xml = new XElement("EnumerationResults",
                new XAttribute("ServiceEndpoint", $"https://{ctx.Request.Host.Host}/"),
                new XAttribute("ContainerName", container),
                new XElement("Prefix", prefix), new XElement("Delimiter", delimiter), items, new XElement("NextMarker"));
            ctx.Response.ContentType = "application/xml";
            await ctx.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml.ToString(SaveOptions.DisableFormatting));
            return $"200 {items.Elements().Count()} items";
        }

        static string ETag(FileInfo file) => "\"0x" + file.LastWriteTimeUtc.Ticks.ToString("X", CultureInfo.InvariantCulture) + "\"";

        static string ContentType(string name) => Path.GetExtension(name).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".svg" => "image/svg+xml",
            ".pdf" => "application/pdf",
            ".txt" => "text/plain",
            _ => "application/octet-stream"
        };
    }
}
