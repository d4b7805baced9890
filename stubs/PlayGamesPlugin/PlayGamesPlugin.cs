// Stands in for the Play Games plugin's engine singleton (GodotPlayGamesServices), which needs an Android device and
// the store's sign-in service: answers the calls GooglePlayServiceManager makes by name, and like the plugin sends
// its answers as signals on a later frame. Registered with Engine.RegisterSingleton by a test or by GodotHost (--play-games).
using System.Collections.Generic;
using Godot;

namespace PlayGamesPlugin;

public class PlayGamesServices : GodotObject
{
    public string AccountId { get; }
    public string PlayerId { get; }
    public bool Initialized { get; private set; }
    public bool SignedIn { get; private set; }

    /// <summary>The score kept for each leaderboard id.</summary>
    public Dictionary<string, int> Scores { get; } = new();

    public PlayGamesServices(string playerId = "a_1234567890")
    {
        PlayerId = playerId;
        AccountId = "account-" + playerId;
        foreach (var signal in new[] { "_on_sign_in_success", "_on_sign_in_failed", "_on_player_info_loaded",
                     "_on_leaderboard_score_submitted", "_on_leaderboard_score_submitting_failed" })
            AddUserSignal(signal);
    }

    public void init(bool enableSaveGames, bool requestEmail, bool requestProfile, string requestToken) => Initialized = true;

    public void signIn()
    {
        SignedIn = Initialized;
        GD.Print($"[play games] sign-in {(SignedIn ? "of " + AccountId : "refused: not initialized")}");
        if (SignedIn) CallDeferred(nameof(Emit), "_on_sign_in_success", AccountId);
        else CallDeferred(nameof(Emit), "_on_sign_in_failed", 4);
    }

    public void loadPlayerInfo()
    {
        var info = new Godot.Collections.Dictionary { { "player_id", PlayerId }, { "display_name", "Player " + PlayerId } };
        GD.Print($"[play games] player info: {Json.Stringify(info)}");
        CallDeferred(nameof(Emit), "_on_player_info_loaded", Json.Stringify(info));
    }

    public void submitLeaderBoardScore(string leaderboardId, int score)
    {
        GD.Print($"[play games] score {score} for leaderboard {leaderboardId}{(SignedIn ? "" : ": refused, not signed in")}");
        if (SignedIn) Scores[leaderboardId] = score;
        CallDeferred(nameof(Emit), SignedIn ? "_on_leaderboard_score_submitted" : "_on_leaderboard_score_submitting_failed", leaderboardId);
    }

    public void showLeaderBoard(string leaderboardId) => GD.Print($"[play games] showing leaderboard {leaderboardId}");

    public void showAllLeaderBoards() => GD.Print("[play games] showing all leaderboards");

    private void Emit(string signal, Variant arg) => EmitSignal(signal, arg);
}
