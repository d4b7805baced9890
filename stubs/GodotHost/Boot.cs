// Stands in for the Godot engine's start: reads project.godot, adds each [autoload] under /root in order (each
// is readied as it enters; an exception in its _Ready is printed and the start goes on), changes to
// run/main_scene, steps frames, quits. The scripts come from the assembly project.godot names.
using System.Reflection;
using Godot;

namespace GodotHost;

public static class Boot
{
    /// <summary>Starts the tree for the project folder (res://) and the user folder (user://) and adds the autoloads;
    /// beforeAutoloads runs once the engine is up (singletons of plugins, settings given at launch).</summary>
    public static SceneTree Start(string projectDir, string userDir, Action beforeAutoloads = null)
    {
        var tree = EngineHost.Start(projectDir, userDir);
        beforeAutoloads?.Invoke();
        var assembly = Assembly.Load((string)ProjectSettings.GetSetting("dotnet/project/assembly_name", "Game"));
        foreach (var (name, path) in Autoloads(System.IO.Path.Combine(projectDir, "project.godot")))
        {
            GD.Print($"Autoload {name}: {path}");
            var node = Create(assembly, path);
            if (node == null) { GD.PushError($"Failed to instantiate an autoload, script '{path}' does not inherit from 'Node'."); continue; }
            node.Name = name;
            tree.Root.AddChild(node);
        }
        return tree;
    }

    /// <summary>The [autoload] entries in file order: name="*res://path" (the star marks a global).</summary>
    public static IEnumerable<(string name, string path)> Autoloads(string projectFile)
    {
        bool inSection = false;
        foreach (var line in File.ReadLines(projectFile).Select(l => l.Trim()))
        {
            if (line.StartsWith('[')) { inSection = line == "[autoload]"; continue; }
            int eq = line.IndexOf('=');
            if (inSection && eq > 0) yield return (line[..eq].Trim(), line[(eq + 1)..].Trim().Trim('"').TrimStart('*'));
        }
    }

    private static Node Create(Assembly assembly, string path)
    {
        if (!path.EndsWith(".cs")) return ResourceLoader.Load<PackedScene>(path)?.Instantiate();
        var types = assembly.GetTypes().Where(t => typeof(Node).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        var type = types.FirstOrDefault(t => t.GetCustomAttribute<ScriptPathAttribute>()?.Path == path)
                   ?? types.FirstOrDefault(t => t.Name == System.IO.Path.GetFileNameWithoutExtension(path));
        return type == null ? null : (Node)Activator.CreateInstance(type);
    }

    /// <summary>The whole run: start, main scene, frames of 1/60 s.</summary>
    public static void Run(string projectDir, string userDir, int frames, Action beforeAutoloads = null)
    {
        var tree = Start(projectDir, userDir, beforeAutoloads);
        var main = (string)ProjectSettings.GetSetting("application/run/main_scene", "");
        GD.Print($"Main scene: {main}");
        var error = tree.ChangeSceneToFile(main);
        if (error != Error.Ok) GD.PrintErr($"Main scene '{main}' could not be opened: {error}");
        for (int i = 0; i < frames; i++) EngineHost.Iterate(1.0 / 60);
        GD.Print($"Stopped after {tree.GetFrame()} frames.");
    }
}
