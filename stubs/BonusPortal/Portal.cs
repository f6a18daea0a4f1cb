// Replacement for the two servers the app calls: the bonus portal (calendars, doors, downloads,
// search) and the news API (GraphQL). All state is in memory, seeded from portal.json; the URLs
// it hands out point back at itself. The songs are MP3s of silent frames with ID3v2 tags that say
// what the catalogue says; the images are one small PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BonusPortal
{
    public class Portal
    {
        public const int DownloadsPerSong = 3;

        static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        readonly JsonObject data;
        readonly Dictionary<string, int> downloads = new Dictionary<string, int>();
        readonly Dictionary<string, HashSet<string>> doorSongs = new Dictionary<string, HashSet<string>>();

        public Portal(string dataFile)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        }

        /// <summary>Starts the server on 127.0.0.1 at the port (0: a free one); Url tells where.</summary>
        public static async Task<WebApplication> Start(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            new Portal(Path.Combine(AppContext.BaseDirectory, "portal.json")).Map(app);
            await app.StartAsync();
            return app;
        }

        public static string Url(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";

        public static async Task Main(string[] args)
        {
            var app = await Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
            Console.WriteLine("bonus portal on " + Url(app));
            await app.WaitForShutdownAsync();
        }

        void Map(WebApplication app)
        {
            app.MapGet("/qr/check/{serial}", (HttpRequest r, string serial) =>
                Calendar(serial, r.Query["code"]) is JsonNode calendar
                    ? Results.Json(new { imageUrl = Image(r, (string)calendar["image"]) })
                    : Refused);

            app.MapGet("/qr/{serial}", (HttpRequest r, string serial) =>
            {
                if (Calendar(serial, r.Query["code"]) == null)
                    return Refused;
                var door = Door(r.Query["itemCode"]);
                return door == null ? NotFound : Results.Json(Product(r, serial, door));
            });

            app.MapGet("/api/Bonus/{serial}", (HttpRequest r, string serial) =>
            {
                if (Calendar(serial, r.Query["code"]) == null)
                    return Refused;
                var door = Door(r.Query["itemCode"]);
                var song = Song(r.Query["orderCode"]);
                if (door == null || song == null)
                    return NotFound;
                var taken = DoorSongs(serial, door);
                var max = (int?)door["bonusMaxCount"] ?? 0;
                var id = (string)song["bonusId"];
                if (!taken.Contains(id) && taken.Count >= max)
                    return Refused;
                return Results.Json(new
                {
                    bonusesLeft = max - taken.Count - (taken.Contains(id) ? 0 : 1),
                    downloadsLeft = DownloadsPerSong - downloads.GetValueOrDefault(serial + "/" + id),
                    downloadUrl = $"{Base(r)}files/{id}.mp3"
                });
            });

            app.MapGet("/api/Bonus/complete/{serial}", (HttpRequest r, string serial) =>
            {
                if (Calendar(serial, r.Query["code"]) == null)
                    return Refused;
                var door = Door(r.Query["itemCode"]);
                var song = Song(r.Query["orderCode"]);
                if (door != null && song != null && string.Equals(r.Query["success"], "True", StringComparison.OrdinalIgnoreCase))
                {
                    var id = (string)song["bonusId"];
                    downloads[serial + "/" + id] = downloads.GetValueOrDefault(serial + "/" + id) + 1;
                    DoorSongs(serial, door).Add(id);
                }
                return Results.Ok();
            });

            app.MapGet("/api/Search", (HttpRequest r) =>
            {
                var term = ((string)r.Query["search"] ?? "").Trim();
                var items = data["songs"].AsArray()
                    .Where(s => ((string)s["title"]).Contains(term, StringComparison.OrdinalIgnoreCase)
                        || ((string)s["artist"]).Contains(term, StringComparison.OrdinalIgnoreCase))
                    .Select(s => SongBonus(r, s));
                return Results.Json(new { items });
            });

            app.MapMethods("/files/{name}.mp3", new[] { "GET", "HEAD" }, (string name) =>
            {
                var song = Song(name.Replace("-preview", ""));
                return song == null ? NotFound : Results.File(Mp3(song, name.EndsWith("-preview") ? 2 : 3), "audio/mpeg");
            });

            app.MapMethods("/images/{name}.png", new[] { "GET", "HEAD" }, (string name) => Results.File(Png, "image/png"));

            app.MapPost("/graphql", async (HttpRequest r) =>
            {
                var variables = (await JsonNode.ParseAsync(r.Body))["variables"];
                var after = (string)variables["after"];
                var items = (data["news"][variables["feed"].ToString()]?.AsArray().ToList() ?? new List<JsonNode>())
                    .OrderByDescending(n => (string)n["date"]).ToList();
                var start = string.IsNullOrEmpty(after) ? 0 : items.FindIndex(n => (string)n["id"] == after) + 1;
                var page = items.Skip(start).Take((int)variables["first"]).ToList();
                var nodes = page.Select(n => new
                {
                    id = (string)n["id"],
                    idRaw = items.IndexOf(n) + 1,
                    headline = (string)n["headline"],
                    date = (string)n["date"],
                    text = (string)n["text"],
                    artists = new[] { new { name = (string)n["artist"] } },
                    images = (bool)n["image"]
                        ? new[] { new { imageUrl = Image(r, (string)n["id"]), thumbnailUrl = Image(r, (string)n["id"] + "-thumb") } }
                        : new object[0]
                });
                return Results.Json(new
                {
                    data = new
                    {
                        news = new
                        {
                            pageInfo = new { hasNextPage = start + page.Count < items.Count, endCursor = (string)page.LastOrDefault()?["id"] },
                            nodes
                        }
                    }
                });
            });
        }

        /// <summary>Refusals come with a short text, as error pages do.</summary>
        static IResult Refused => Results.Text("forbidden", statusCode: 403);

        static IResult NotFound => Results.Text("not found", statusCode: 404);

        object Product(HttpRequest r, string serial, JsonNode door)
        {
            var bonuses = new List<object>();
            foreach (var id in door["songs"]?.AsArray() ?? new JsonArray())
                bonuses.Add(SongBonus(r, Song((string)id)));
            if (door["news"] is JsonNode news)
                bonuses.Add(new { bonusId = news["feed"].ToString(), title = (string)news["title"], mediaType = "news" });
            if (door["wallpaper"] is JsonNode wallpaper)
                bonuses.Add(new { bonusId = (string)door["code"], title = "Wallpaper", imageUrl = Image(r, (string)wallpaper), mediaType = "wallpaper" });
            return new
            {
                title = (string)door["title"],
                imageUrl = Image(r, (string)door["code"]),
                hasImage = true,
                popupImageUrl = door["popup"] is JsonNode popup ? Image(r, (string)popup) : null,
                bonusCount = DoorSongs(serial, door).Count,
                bonusMaxCount = (int?)door["bonusMaxCount"] ?? 0,
                bonuses
            };
        }

        object SongBonus(HttpRequest r, JsonNode song) => new
        {
            bonusId = (string)song["bonusId"],
            title = (string)song["title"],
            artist = (string)song["artist"],
            imageUrl = Image(r, "cover-" + (string)song["bonusId"]),
            prelistenUrl = $"{Base(r)}files/{(string)song["bonusId"]}-preview.mp3",
            mediaType = "music"
        };

        JsonNode Calendar(string serial, string code) =>
            data["calendars"].AsArray().FirstOrDefault(c => (string)c["serial"] == serial && (string)c["code"] == code);

        JsonNode Door(string code) => data["doors"].AsArray().FirstOrDefault(d => (string)d["code"] == code);

        JsonNode Song(string id) => data["songs"].AsArray().FirstOrDefault(s => (string)s["bonusId"] == id);

        HashSet<string> DoorSongs(string serial, JsonNode door)
        {
            var key = serial + "/" + (string)door["code"];
            if (!doorSongs.TryGetValue(key, out var set))
                doorSongs[key] = set = new HashSet<string>();
            return set;
        }

        static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}/";

        static string Image(HttpRequest r, string name) => $"{Base(r)}images/{name}.png";

        /// <summary>Silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz) with an ID3v2 tag and a cover.</summary>
        static byte[] Mp3(JsonNode song, int seconds)
        {
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
            var stream = new MemoryStream();
            for (var i = 0; i < seconds * 44100 / 1152; i++)
                stream.Write(frame, 0, frame.Length);
            using (var file = TagLib.File.Create(new MemoryFile(stream), "audio/mpeg", TagLib.ReadStyle.Average))
            {
                var tag = file.GetTag(TagLib.TagTypes.Id3v2, true);
                tag.Title = (string)song["title"];
                tag.Performers = new[] { (string)song["artist"] };
                tag.Album = (string)song["album"];
                tag.Genres = new[] { (string)song["genre"] };
                tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(Png)) { MimeType = "image/png" } };
                file.Save();
            }
            return stream.ToArray();
        }

        class MemoryFile : TagLib.File.IFileAbstraction
        {
            readonly MemoryStream stream;
            public MemoryFile(MemoryStream stream) { this.stream = stream; }
            public string Name => "song.mp3";
            public Stream ReadStream => stream;
            public Stream WriteStream => stream;
            public void CloseStream(Stream s) { }
        }
    }
}
