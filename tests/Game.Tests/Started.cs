using Godot;

namespace Game.Tests;

/// <summary>The game started as the engine starts it: the real src/ as res://, a fresh user folder, the start's log kept.</summary>
public abstract class Started : IDisposable
{
    protected readonly string User = Directory.CreateTempSubdirectory("game-user-").FullName;
    protected SceneTree Tree;
    protected string Log = "";

    /// <summary>Starts the autoloads and steps one frame; files put in the user folder first are there at the start.</summary>
    protected void Start(params (string name, string text)[] userFiles)
    {
        foreach (var (name, text) in userFiles) File.WriteAllText(UserPath(name), text);
        var log = new StringWriter();
        var err = Console.Error;
        Console.SetError(log);
        try { Tree = GodotHost.Boot.Start(StartTests.SrcDir(), User); Frames(1); }
        finally { Console.SetError(err); }
        Log = log.ToString();
    }

    protected string UserPath(string name) => System.IO.Path.Combine(User, name);

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Iterate(1.0 / 60);
    }

    public void Dispose() => Directory.Delete(User, true);
}
