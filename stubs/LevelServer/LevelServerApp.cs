// Stand-in of the game's level server, written from the game's client calls (src/LevelFileManager.cs).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Primitives;

namespace LevelServer;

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
        var builder = WebApplication.CreateBuilder(args);
        var store = new Store(builder.Configuration["data"]);
        var app = builder.Build();

        app.MapGet("/settings.json", () => Results.Text("{\"provider\":0}", "application/json"));

        app.MapGet("/files/{name}", (string name) =>
        {
            byte[] bytes;
            lock (store)
                bytes = store.ReadBytes("files/" + name);
            return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "application/octet-stream");
        });

        app.MapPost("/player/register", async (HttpContext ctx) =>
        {
            var form = await ReadForm(ctx);
            string device = form["device-id"];
            if (string.IsNullOrEmpty(device))
                return Reply(null, 1);
            lock (store)
            {
                var player = new Player { Uid = store.State.NextUid++, Pass = NewSecret(), DeviceId = device };
                store.State.Players.Add(player);
                store.Save();
                return Reply(new() { ["uid"] = player.Uid, ["pass"] = player.Pass });
            }
        });

        app.MapPost("/player/activate", async (HttpContext ctx) =>
        {
            var form = await ReadForm(ctx);
            lock (store)
            {
                int error = FindPlayer(store, form, out Player player);
                if (error != 0)
                    return Reply(null, error);
                player.Active = true;
                store.Save();
                return Reply(null);
            }
        });

        app.MapPost("/player/login", async (HttpContext ctx) =>
        {
            var form = await ReadForm(ctx);
            lock (store)
            {
                int error = FindPlayer(store, form, out Player player);
                if (error != 0)
                    return Reply(null, error);
                string sid = NewSecret();
                var session = new Session(player.Uid, NewSecret());
                store.Sessions[sid] = session;
                return Reply(new() { ["uid"] = player.Uid, ["sid"] = sid, ["tkn"] = session.Tkn });
            }
        });

        app.MapPost("/file/catalog", async (HttpContext ctx) =>
        {
            var form = await ReadForm(ctx);
            int page = int.TryParse(ctx.Request.Query["page"], out int p) && p > 0 ? p : 1;
            string search = ((string)form["search"] ?? "").Trim();
            lock (store)
            {
                if (SessionOf(store, ctx) == null)
                    return Reply(null, 0);
                IEnumerable<LevelFile> files = store.State.Files;
                if (search.Length > 0)
                    files = files.Where(f => f.LevelName.Contains(search, StringComparison.OrdinalIgnoreCase));
                // "order_by[3][vote]" = best vote first, then newest; otherwise ("order_by[1][created]") newest first.
                var ordered = form.ContainsKey("order_by[3][vote]")
                    ? files.OrderByDescending(f => f.Vote).ThenByDescending(f => f.Created, StringComparer.Ordinal)
                    : files.OrderByDescending(f => f.Created, StringComparer.Ordinal);
                var matches = ordered.ThenByDescending(f => f.Id).ToList();
                int pages = Math.Max(1, (matches.Count + PageSize - 1) / PageSize);
                return Reply(new()
                {
                    ["pages"] = pages,
                    ["page"] = page,
                    ["limit"] = PageSize,
                    ["count"] = matches.Count,
                    ["files"] = matches.Skip((page - 1) * PageSize).Take(PageSize).Select(FileJson).ToArray(),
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
                using var buffer = new MemoryStream();
                await part.CopyToAsync(buffer);
                bytes = buffer.ToArray();
            }
            lock (store)
            {
                var session = SessionOf(store, ctx);
                if (session == null)
                    return Reply(null, 0);
                string name = ((string)form["level-name"])?.Trim();
                if (string.IsNullOrEmpty(name))
                    return Reply(null, 1);
                if (bytes == null)
                    return Reply(null, 5);
                var file = new LevelFile
                {
                    Id = store.State.NextFileId++,
                    LevelName = name,
                    SaveAs = form["save_as"],
                    AuthorId = session.Uid,
                    Created = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                };
                file.Filename = $"files/{file.Id}.lvl";
                store.WriteBytes(file.Filename, bytes);
                store.State.Files.Add(file);
                store.Save();
                return Reply(new() { ["files"] = new[] { FileJson(file) } });
            }
        });

        app.MapPost("/file/vote", async (HttpContext ctx) =>
        {
            var form = await ReadForm(ctx);
            lock (store)
            {
                var session = SessionOf(store, ctx);
                if (session == null)
                    return Reply(null, 0);
                if (!int.TryParse(form["file_id"], out int fileId) || StringValues.IsNullOrEmpty(form["vote"]))
                    return Reply(null, 1);
                var file = store.State.Files.FirstOrDefault(f => f.Id == fileId);
                if (file == null)
                    return Reply(null, 3);
                if (!int.TryParse(form["vote"], out int vote) || vote < 1 || vote > 5)
                    return Reply(null, 4);
                file.Vote = (file.Vote * file.VoteQty + vote) / (file.VoteQty + 1);
                file.VoteQty++;
                store.State.Votes.Add(new VoteRecord { Uid = session.Uid, FileId = file.Id, Value = vote });
                store.Save();
                return Reply(new() { ["files"] = new[] { FileJson(file) } });
            }
        });

        return app;
    }

    static async Task<IFormCollection> ReadForm(HttpContext ctx)
    {
        if (!ctx.Request.HasFormContentType)
            return FormCollection.Empty;
        try
        {
            return await ctx.Request.ReadFormAsync();
        }
        catch (Exception e) when (e is InvalidDataException or IOException or BadHttpRequestException)
        {
            return FormCollection.Empty; // a malformed body is answered like missing fields
        }
    }

    // Checks the form's uid and pass: 0 when they match a player, else the error code.
    static int FindPlayer(Store store, IFormCollection form, out Player player)
    {
        player = null;
        if (!int.TryParse(form["uid"], out int uid) || StringValues.IsNullOrEmpty(form["pass"]))
            return 1;
        player = store.State.Players.FirstOrDefault(x => x.Uid == uid && x.Pass == form["pass"]);
        return player == null ? 2 : 0;
    }

    static Session SessionOf(Store store, HttpContext ctx)
    {
        string sid = ctx.Request.Cookies["session"];
        return sid != null && store.Sessions.TryGetValue(sid, out var session) ? session : null;
    }

    static Dictionary<string, object> FileJson(LevelFile f) => new()
    {
        ["id"] = f.Id,
        ["level_name"] = f.LevelName,
        ["vote"] = f.Vote,
        ["vote_qty"] = f.VoteQty,
        ["filename"] = f.Filename,
        ["created"] = f.Created,
        ["author_id"] = f.AuthorId.ToString(CultureInfo.InvariantCulture),
    };

    static IResult Reply(Dictionary<string, object> d, params int[] errors)
    {
        var body = new { d = d ?? new Dictionary<string, object>(), m = new { e = errors } };
        return Results.Text(JsonSerializer.Serialize(body, Store.Json), "application/json");
    }

    static string NewSecret() => RandomNumberGenerator.GetHexString(32, lowercase: true);
}
