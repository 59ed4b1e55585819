// Stand-in of the game's level server, written from the game's client calls (src/LevelFileManager.cs).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Primitives;

namespace LevelServer
{
    // Every POST reply is HTTP 200 with {"d":{...},"m":{"e":[...]}}, as LevelFileManager.ServerData reads it.
    // The client merges d into what it holds (FromJsonOverwrite), so each reply carries only its own fields.
    // Error codes in m.e (empty on success):
    //   0 = no session cookie or unknown session (the client logs in again)
    //   1 = a form field is missing or malformed
    //   2 = unknown player or wrong pass
    //   3 = unknown file
    //   4 = vote is not a whole number from 1 to 5
    //   5 = upload without level bytes (no non-empty "new-level" file part)
    // The client signs each request with a "token" built from salts only the real server knows,
    // so this stand-in accepts any token and does not check it.
    public static class LevelServerApp
    {
        const int PageSize = 10;

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var store = new Store();

            app.MapGet("/settings.json", () => Results.Text("{\"provider\":0}", "application/json"));

            app.MapGet("/files/{name}", (string name) =>
            {
                byte[] bytes;
                lock (store)
                    bytes = store.FileBytes.GetValueOrDefault("files/" + name);
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "application/octet-stream");
            });

            app.MapPost("/player/register", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                if (StringValues.IsNullOrEmpty(form["device-id"]))
                    return Reply(null, 1);
                lock (store)
                {
                    var player = new Player { Uid = store.NextUid++, Pass = NewSecret() };
                    store.Players.Add(player);
                    return Reply(new Dictionary<string, object>
                    {
                        { "uid", player.Uid },
                        { "pass", player.Pass },
                    });
                }
            });

            app.MapPost("/player/activate", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                lock (store)
                {
                    Player player;
                    int error = FindPlayer(store, form, out player);
                    return error != 0 ? Reply(null, error) : Reply(null);
                }
            });

            app.MapPost("/player/login", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                lock (store)
                {
                    Player player;
                    int error = FindPlayer(store, form, out player);
                    if (error != 0)
                        return Reply(null, error);
                    string sid = NewSecret();
                    store.Sessions.Add(sid);
                    return Reply(new Dictionary<string, object>
                    {
                        { "uid", player.Uid },
                        { "sid", sid },
                        { "tkn", NewSecret() },
                    });
                }
            });

            app.MapPost("/file/catalog", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                int page;
                if (!int.TryParse(ctx.Request.Query["page"], out page) || page < 1)
                    page = 1;
                string search = ((string)form["search"] ?? "").Trim();
                lock (store)
                {
                    if (!LoggedIn(store, ctx))
                        return Reply(null, 0);
                    IEnumerable<LevelFile> files = store.Files;
                    if (search.Length > 0)
                        files = files.Where(f => f.LevelName.Contains(search, StringComparison.OrdinalIgnoreCase));
                    // "order_by[3][vote]" = best vote first, then newest; otherwise ("order_by[1][created]") newest first.
                    var ordered = form.ContainsKey("order_by[3][vote]")
                        ? files.OrderByDescending(f => f.Vote).ThenByDescending(f => f.Created, StringComparer.Ordinal)
                        : files.OrderByDescending(f => f.Created, StringComparer.Ordinal);
                    var matches = ordered.ThenByDescending(f => f.Id).ToList();
                    return Reply(new Dictionary<string, object>
                    {
                        { "pages", Math.Max(1, (matches.Count + PageSize - 1) / PageSize) },
                        { "count", matches.Count },
                        { "files", matches.Skip((page - 1) * PageSize).Take(PageSize).Select(FileJson).ToArray() },
                    });
                }
            });

            app.MapPost("/file/upload", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                var part = form.Files["new-level"];
                byte[] bytes = null;
                if (part != null && part.Length > 0)
                {
                    using (var buffer = new MemoryStream())
                    {
                        await part.CopyToAsync(buffer);
                        bytes = buffer.ToArray();
                    }
                }
                lock (store)
                {
                    if (!LoggedIn(store, ctx))
                        return Reply(null, 0);
                    string name = ((string)form["level-name"])?.Trim();
                    if (string.IsNullOrEmpty(name))
                        return Reply(null, 1);
                    if (bytes == null)
                        return Reply(null, 5);
                    var file = new LevelFile
                    {
                        Id = store.NextFileId++,
                        LevelName = name,
                        Created = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    };
                    file.Filename = "files/" + file.Id + ".lvl";
                    store.FileBytes[file.Filename] = bytes;
                    store.Files.Add(file);
                    return Reply(FilesReply(file));
                }
            });

            app.MapPost("/file/vote", async (HttpContext ctx) =>
            {
                var form = await ReadForm(ctx);
                lock (store)
                {
                    if (!LoggedIn(store, ctx))
                        return Reply(null, 0);
                    int fileId;
                    if (!int.TryParse(form["file_id"], out fileId) || StringValues.IsNullOrEmpty(form["vote"]))
                        return Reply(null, 1);
                    var file = store.Files.FirstOrDefault(f => f.Id == fileId);
                    if (file == null)
                        return Reply(null, 3);
                    int vote;
                    if (!int.TryParse(form["vote"], out vote) || vote < 1 || vote > 5)
                        return Reply(null, 4);
                    file.Vote = (file.Vote * file.VoteQty + vote) / (file.VoteQty + 1);
                    file.VoteQty++;
                    return Reply(FilesReply(file));
                }
            });

            return app;
        }

        static async Task<IFormCollection> ReadForm(HttpContext ctx)
        {
            if (!ctx.Request.HasFormContentType)
                return FormCollection.Empty;
            return await ctx.Request.ReadFormAsync();
        }

        // Checks the form's uid and pass: 0 when they match a player, else the error code.
        static int FindPlayer(Store store, IFormCollection form, out Player player)
        {
            player = null;
            int uid;
            if (!int.TryParse(form["uid"], out uid) || StringValues.IsNullOrEmpty(form["pass"]))
                return 1;
            string pass = form["pass"];
            player = store.Players.FirstOrDefault(x => x.Uid == uid && x.Pass == pass);
            return player == null ? 2 : 0;
        }

        static bool LoggedIn(Store store, HttpContext ctx)
        {
            string sid = ctx.Request.Cookies["session"];
            return sid != null && store.Sessions.Contains(sid);
        }

        static Dictionary<string, object> FileJson(LevelFile f)
        {
            return new Dictionary<string, object>
            {
                { "id", f.Id },
                { "level_name", f.LevelName },
                { "vote", f.Vote },
                { "vote_qty", f.VoteQty },
                { "filename", f.Filename },
                { "created", f.Created },
            };
        }

        static Dictionary<string, object> FilesReply(LevelFile f)
        {
            return new Dictionary<string, object>
            {
                { "files", new[] { FileJson(f) } },
            };
        }

        static IResult Reply(Dictionary<string, object> d, params int[] errors)
        {
            var body = new { d = d ?? new Dictionary<string, object>(), m = new { e = errors } };
            return Results.Text(JsonSerializer.Serialize(body), "application/json");
        }

        static string NewSecret()
        {
            return RandomNumberGenerator.GetHexString(32, true);
        }
    }
}
