// Stands in for the game's stats server: `dotnet run --project stubs/GameStatsServer -- PORT`, ended by Ctrl+C.
using GameStatsServer;

using var server = new StatsServer(args.Length > 0 ? int.Parse(args[0]) : 8089);
Console.WriteLine($"Stats server stand-in listening at {server.Url}");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
