// Stand-in of the game's level server, written from the game's client calls (src/LevelFileManager.cs).
namespace LevelServer
{
    public class Player
    {
        public int Uid;
        public string Pass;
    }

    public class LevelFile
    {
        public int Id;
        public string LevelName;
        public double Vote;
        public int VoteQty;
        public string Filename;
        public string Created;
    }

    // Everything the server holds, in memory only: a restart forgets it.
    // Callers lock on the Store instance around every use.
    public class Store
    {
        public int NextUid = 1;
        public int NextFileId = 1;
        public List<Player> Players = new List<Player>();
        public List<LevelFile> Files = new List<LevelFile>();
        public Dictionary<string, byte[]> FileBytes = new Dictionary<string, byte[]>(); // by filename
        public HashSet<string> Sessions = new HashSet<string>(); // the sids given at login
    }
}
