// Working replacement for the image feed and the thumbnail service: serves the images of a folder, their RSS and thumbnails.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

string folder = Path.GetFullPath(args[0]);
string address = args.Length > 1 ? args[1] : "http://127.0.0.1:8080";
WebApplication app = WebApplication.Create();
app.Urls.Add(address);

app.MapGet("/pipes/pipe.run", () =>
{
    var items = Directory.GetFiles(folder).Select(file =>
    {
        string[] words = Path.GetFileNameWithoutExtension(file).Split(" - ", 2);
        return new XElement("item",
            new XElement("title", words[0]),
            new XElement("author", words.Length > 1 ? words[1] : ""),
            new XElement("link", address + "/images/" + Uri.EscapeDataString(Path.GetFileName(file))),
            new XElement("pubDate", File.GetLastWriteTimeUtc(file)));
    });
    XElement rss = new XElement("rss", new XAttribute("version", "2.0"), new XElement("channel", items));
    return Results.Text(rss.ToString(), "application/rss+xml");
});

app.MapGet("/images/{name}", (string name) => Results.File(Path.Combine(folder, name), "image/jpeg"));

app.MapGet("/services/thumb.svc", async (string url, int w) =>
{
    using HttpClient http = new HttpClient();
    using SKBitmap image = SKBitmap.Decode(await http.GetByteArrayAsync(url));
    using SKBitmap thumbnail = image.Resize(new SKImageInfo(w, image.Height * w / image.Width), SKSamplingOptions.Default);
    return Results.Bytes(thumbnail.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray(), "image/jpeg");
});

app.Run();
