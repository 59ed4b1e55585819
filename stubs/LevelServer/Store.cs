// Stand-in of the game's level server, written from the game's client calls (src/LevelFileManager.cs).
using System.Text.Json;

namespace LevelServer;

public class Player
{
    public int Uid { get; set; }
    public string Pass { get; set; }
    public string DeviceId { get; set; }
    public bool Active { get; set; }
}

public class LevelFile
{
    public int Id { get; set; }
    public string LevelName { get; set; }
    public string SaveAs { get; set; }
    public int AuthorId { get; set; }
    public double Vote { get; set; }
    public int VoteQty { get; set; }
    public string Filename { get; set; }
    public string Created { get; set; }
}

public class VoteRecord
{
    public int Uid { get; set; }
    public int FileId { get; set; }
    public int Value { get; set; }
}

// Everything that is kept in the data folder's state.json.
public class State
{
    public int NextUid { get; set; } = 1;
    public int NextFileId { get; set; } = 1;
    public List<Player> Players { get; set; } = new();
    public List<LevelFile> Files { get; set; } = new();
    public List<VoteRecord> Votes { get; set; } = new();
}

public record Session(int Uid, string Tkn);

// Holds the state; callers lock on the Store instance around every use.
// With a data folder: <data>/state.json plus <data>/files/<id>.lvl; without one, all in memory.
public class Store
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    readonly string dataDir;
    readonly Dictionary<string, byte[]> blobs = new();

    public State State { get; } = new();
    public Dictionary<string, Session> Sessions { get; } = new(); // never saved: a restart forgets them

    public Store(string dataDir)
    {
        this.dataDir = string.IsNullOrEmpty(dataDir) ? null : dataDir;
        if (this.dataDir == null)
            return;
        Directory.CreateDirectory(Path.Combine(this.dataDir, "files"));
        string path = StatePath;
        if (File.Exists(path))
            State = JsonSerializer.Deserialize<State>(File.ReadAllText(path), Json);
    }

    string StatePath => Path.Combine(dataDir, "state.json");

    public void Save()
    {
        if (dataDir == null)
            return;
        File.WriteAllText(StatePath + ".tmp", JsonSerializer.Serialize(State, Json));
        File.Move(StatePath + ".tmp", StatePath, true);
    }

    public void WriteBytes(string filename, byte[] bytes)
    {
        if (dataDir == null)
            blobs[filename] = bytes;
        else
            File.WriteAllBytes(Path.Combine(dataDir, filename), bytes);
    }

    // Only names of known file records are served, so a request cannot reach any other path.
    public byte[] ReadBytes(string filename)
    {
        if (!State.Files.Any(f => f.Filename == filename))
            return null;
        if (dataDir == null)
            return blobs.GetValueOrDefault(filename);
        string path = Path.Combine(dataDir, filename);
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }
}
