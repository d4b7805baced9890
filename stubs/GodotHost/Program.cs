// Stands in for the Godot engine's executable: GodotHost PROJECT_DIR USER_DIR [FRAMES] [--play-games] [--stats-url URL].
// --play-games registers the Play Games plugin's stand-in; --stats-url sets game_stats/api_endpoint_url.
using Godot;

var rest = args.ToList();
bool playGames = rest.Remove("--play-games");
int at = rest.IndexOf("--stats-url");
string statsUrl = at >= 0 && at + 1 < rest.Count ? rest[at + 1] : null;
if (at >= 0) rest.RemoveRange(at, Math.Min(2, rest.Count - at));
if (rest.Count < 2 || (at >= 0 && statsUrl == null))
{
    Console.Error.WriteLine("usage: GodotHost PROJECT_DIR USER_DIR [FRAMES] [--play-games] [--stats-url URL]");
    return 2;
}
GodotHost.Boot.Run(rest[0], rest[1], rest.Count > 2 ? int.Parse(rest[2]) : 120, () =>
{
    if (playGames) Engine.RegisterSingleton("GodotPlayGamesServices", new PlayGamesPlugin.PlayGamesServices());
    if (statsUrl != null) ProjectSettings.SetSetting("game_stats/api_endpoint_url", statsUrl);
});
return 0;
