/*
 * Posts recorded stats through GameStatManager to the URL set in game_stats/api_endpoint_url
 * before the autoloads. The URL points either to a local StatsServer or to a port where nothing
 * listens. The test checks the reported result and code and the JSON the server received. FreePort
 * and SendStats also serve SignInTests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using GameStatsServer;
using Godot;

namespace Game.Tests;

public sealed class StatsTests : Started
{
    internal static int FreePort()
    {
        // Port 0 lets the system choose a free port, which is read back from the listener before
        // it stops.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Sends the recorded stats as the end of a level does and steps frames until ApiRequestCompleted reports.</summary>
    internal static (long Result, long Code) SendStats()
    {
        (long, long)? answer = null;
        GameStatManager.Instance.ApiRequestCompleted += (result, code, _) => answer = (result, code);
        GameStatManager.Instance.SendGameStats(95.5f, 3, 10, 7, 42, 1, "player-uid", "save-uid");
        // Frames are stepped with 5 ms sleeps, for at most 1000 rounds, until the handler has set
        // the answer. If it never does, the test fails with a timeout.
        for (int i = 0; i < 1000 && answer == null; i++) { Frames(1); Thread.Sleep(5); }
        return answer ?? throw new TimeoutException("ApiRequestCompleted was not emitted");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Recorded_shots_and_damages_are_posted_to_the_endpoint_of_the_setting(bool serverUp)
    {
        using var server = new StatsServer(FreePort());
        // A second FreePort gives a port nothing listens on, so the request ends in CantConnect.
        var url = serverUp ? server.Url : $"http://127.0.0.1:{FreePort()}/api/game-data";
        GodotHost.Boot.Start(StartTests.SrcDir(), User, () => ProjectSettings.SetSetting("game_stats/api_endpoint_url", url));
        var stats = GameStatManager.Instance;
        stats.StartRecord(3);
        // Weapon 0 shoots twice and weapon 2 once, which gives shots {0:2, 2:1}. Damages add up
        // per weapon: 40 + 5 = 45 for weapon 0 and 15 for weapon 2.
        stats.RegisterShot(0); stats.RegisterShot(0); stats.RegisterShot(2);
        stats.AddDamages(40, 0); stats.AddDamages(15, 2); stats.AddDamages(5, 0);

        var (result, code) = SendStats();

        if (!serverUp)
        {
            Assert.Equal((long)HttpRequest.Result.CantConnect, result);
            return;
        }
        Assert.Equal((0L, 200L), (result, code));
        var (token, body) = Assert.Single(server.Received);
        Assert.Matches("^[0-9a-f]{64}$", token);
        var json = JsonDocument.Parse(body).RootElement;
        // Without the plugin the sign-in service stays off and the stats carry no player id.
        Assert.Equal(GooglePlayServiceManager.States.NotConnected, GooglePlayServiceManager.Instance.GetState());
        Assert.Equal("0000", json.GetProperty("playerId").GetString());
        Assert.Equal((string)ProjectSettings.GetSetting("application/config/version"), json.GetProperty("gameVersion").GetString());
        Assert.Equal(95.5, json.GetProperty("gameDuration").GetDouble());
        // The five integers come in order from the SendGameStats arguments after the duration: 3,
        // 10, 7, 42, 1.
        Assert.Equal([3, 10, 7, 42, 1], new[] { "levelId", "totalWaves", "wavesAchieved", "enemiesKilled", "difficultyId" }.Select(k => json.GetProperty(k).GetInt32()));
        Assert.Equal(new Dictionary<string, int> { ["0"] = 45, ["2"] = 15 }, json.GetProperty("weaponDamages").Deserialize<Dictionary<string, int>>());
        Assert.Equal(new Dictionary<string, int> { ["0"] = 2, ["2"] = 1 }, json.GetProperty("weaponShots").Deserialize<Dictionary<string, int>>());
        Assert.Equal(("player-uid", "save-uid"), (json.GetProperty("playerUniqueId").GetString(), json.GetProperty("gameSaveUniqueId").GetString()));
        Assert.NotEmpty(json.GetProperty("osVersion").GetString()!);
        Assert.True(DateTime.TryParse(json.GetProperty("updatedAt").GetString(), out _));
    }
}
