// Stand-in of the game's level server, written from the game's client calls (src/LevelFileManager.cs).
// Usage: dotnet run --project stubs/LevelServer -- --urls http://127.0.0.1:PORT
LevelServer.LevelServerApp.Create(args).Run();
