/*
 * Checks that Boot.Start puts every [autoload] of project.godot under /root in file order. Each
 * node must be named as in the file and be the same object as its class's static Instance. The
 * test runs once on src and once on a folder holding only project.godot.
 */
using System.Reflection;
using Godot;

// The engine stand-in keeps its state in statics (one tree, one set of settings): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

public sealed class StartTests : IDisposable
{
    private readonly string _temp = Directory.CreateTempSubdirectory("game-tests-").FullName;

    public void Dispose() => Directory.Delete(_temp, true);

    internal static string SrcDir()
    {
        // Each parent of the output folder is tried until one holds src/project.godot; reaching
        // the root throws.
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(System.IO.Path.Combine(d.FullName, "src", "project.godot"))) return System.IO.Path.Combine(d.FullName, "src");
        throw new DirectoryNotFoundException("src/project.godot not found above " + AppContext.BaseDirectory);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Start_puts_every_autoload_under_root_by_name_and_sets_its_instance(bool withDataFiles)
    {
        var res = SrcDir();
        if (!withDataFiles)
        {
            res = Directory.CreateDirectory(System.IO.Path.Combine(_temp, "res")).FullName;
            File.Copy(System.IO.Path.Combine(SrcDir(), "project.godot"), System.IO.Path.Combine(res, "project.godot"));
        }

        var tree = GodotHost.Boot.Start(res, System.IO.Path.Combine(_temp, "user"));
        EngineHost.Iterate(1.0 / 60);

        var names = GodotHost.Boot.Autoloads(System.IO.Path.Combine(res, "project.godot")).Select(a => a.name).ToList();
        // This count must follow project.godot, so adding or removing an autoload changes it.
        Assert.Equal(13, names.Count);
        Assert.Equal(names, tree.Root.GetChildren().Select(n => (string)n.Name));
        var game = typeof(GameManager).Assembly;
        foreach (var name in names)
        {
            var node = tree.Root.GetNodeOrNull<Node>("/root/" + name);
            Assert.NotNull(node);
            // Assembly.GetType takes a full name, so this finds only classes in no namespace that
            // are named as their autoload.
            var instance = game.GetType(name)!.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)!.GetValue(null);
            Assert.Same(node, instance);
        }
        // Without the data files no final level is known, so GetFinalLevel is not above 0.
        Assert.Equal(withDataFiles, LevelRepository.Instance.GetFinalLevel() > 0);
    }
}
