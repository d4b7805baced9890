// Stands in for the Godot engine's executable: GodotHost PROJECT_DIR USER_DIR [FRAMES].
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: GodotHost PROJECT_DIR USER_DIR [FRAMES]");
    return 2;
}
return GodotHost.Boot.Run(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 120);
