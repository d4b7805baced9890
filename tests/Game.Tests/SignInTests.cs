using System.Text.Json;
using GameStatsServer;
using Godot;
using PlayGamesPlugin;

namespace Game.Tests;

public sealed class SignInTests : Started
{
    [Fact]
    public void Sign_in_through_the_plugin_connects_uploads_the_score_and_names_the_player_in_the_stats()
    {
        using var server = new StatsServer(StatsTests.FreePort());
        var plugin = new PlayGamesServices("p_42");
        // Both are set in the callback that runs before the autoloads, so they exist when the
        // autoloads' _Ready runs.
        GodotHost.Boot.Start(StartTests.SrcDir(), User, () =>
        {
            Engine.RegisterSingleton("GodotPlayGamesServices", plugin);
            ProjectSettings.SetSetting("game_stats/api_endpoint_url", server.Url);
        });
        var service = GooglePlayServiceManager.Instance;
        Assert.True(service.IsConnected(GooglePlayServiceManager.SignalName.OnPlayerConnect, Callable.From(GameManager.Instance.OnPlayerConnect)));
        int connects = 0;
        service.OnPlayerConnect += () => connects++;

        Frames(1); // the plugin answers the sign-in
        Frames(1); // then the player info

        Assert.Equal((GooglePlayServiceManager.States.Connected, 1), (service.GetState(), connects));
        PlayerInfoManager.Instance.AddDiamonds(120);
        PlayerInfoManager.Instance.Save();
        Assert.Equal(120, plugin.Scores["YOUR_LEADERBOARD_ID"]);

        GameStatManager.Instance.StartRecord(1);
        Assert.Equal(200, StatsTests.SendStats().Code);
        // After the sign-in, the posted playerId is the plugin's id rather than the "0000" sent
        // without one.
        Assert.Equal("p_42", JsonDocument.Parse(Assert.Single(server.Received).Body).RootElement.GetProperty("playerId").GetString());
    }
}
