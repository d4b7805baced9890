/*
 * Bridges the Godot Play Games Services engine singleton to C# game code. _Ready registers this
 * node as Instance, initializes the plugin, wires the plugin's callback signals to private
 * handlers, forwards OnPlayerConnect to a GameManager node when one exists, and then starts
 * sign-in. The sign-in callbacks set _state, which UploadScore checks before submitting. A
 * successful sign-in emits OnPlayerConnect and requests player info. That info arrives as JSON and
 * is copied into _playerInfo, which GetPlayerInfo and GetPlayerId read.
 */
using Godot;
using System;
using System.Collections.Generic;
public partial class GooglePlayServiceManager : Node
{
    private GodotObject GPGS;
		[Signal] public delegate void OnPlayerConnectEventHandler();
	public enum States
	{
		Connected,
		NotConnected,
		Error,
	}

    private States _state = States.NotConnected;
    /// <summary>
    /// Stays 0 when the singleton is absent, is set to 1 once it is found, and is replaced by the
    /// plugin's code when sign-in fails.
    /// </summary>
    private int _lastError = default;

    private Dictionary<string, object> _playerInfo;

	public static GooglePlayServiceManager Instance { get; private set; } = null;
	private const string LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";

	public override void _Ready()
	{
		Instance = this;
		// Check if the singleton exists
		if (Engine.HasSingleton("GodotPlayGamesServices"))
		{
			_lastError = 1;
			// Obtain the singleton reference
			this.GPGS = Engine.GetSingleton("GodotPlayGamesServices") 
				   ?? throw new NullReferenceException("GodotPlayGamesServices singleton not found");
			// Initialize the plugin
			this.GPGS.Call("init", true, false, false, "");

			// Connect signals with essential error handling
			var error = this.GPGS.Connect("_on_sign_in_success", Callable.From((string accountId) => this.OnSignInSuccess(accountId)));
			// Any failed connection throws, which ends _Ready before SignIn is reached.
			if (error != Error.Ok)
				throw new ArgumentException($"Error connecting signal _on_sign_in_success: {error}");

			error = this.GPGS.Connect("_on_sign_in_failed", Callable.From((int errorCode) => this.OnSignInFailed(errorCode)));
			if (error != Error.Ok)
				throw new ArgumentException($"Error connecting signal _on_sign_in_failed: {error}");
			error = this.GPGS.Connect("_on_leaderboard_score_submitted", Callable.From((string leaderboardId) => this.OnLeaderboardScoreSubmitted(leaderboardId)));
			if (error != Error.Ok)
				throw new ArgumentException($"Error connecting signal _on_leaderboard_score_submitted: {error}");

			error = this.GPGS.Connect("_on_leaderboard_score_submitting_failed", Callable.From((string leaderboardId) => this.OnLeaderboardScoreSubmittingFailed(leaderboardId)));
			if (error != Error.Ok)
				throw new ArgumentException($"Error connecting signal _on_leaderboard_score_submitting_failed: {error}");
			error = this.GPGS.Connect("_on_player_info_loaded", Callable.From((string info) => this.OnPlayerInfoLoaded(info)));
			if (error != Error.Ok)
				throw new ArgumentException($"Error connecting signal _on_player_info_loaded: {error}");
			// GameManager is optional; without it the OnPlayerConnect signal is still emitted but
			// has no listener connected here.
			var gameManager = GetNodeOrNull<GameManager>("/root/GameManager");
			if (gameManager != null)
			{
				// Convert the callback method to a Callable
				var callable = Callable.From(gameManager.OnPlayerConnect);
				// Connect the signal OnPlayerConnect to this callable
				error = Connect(SignalName.OnPlayerConnect, callable);
				if (error != Error.Ok)
					throw new ArgumentException($"Error connecting signal OnPlayerConnect: {error}");
			}
			// Start the sign-in process
			this.SignIn();
		}
	}
	public bool IsPlayerConnected()
	{
		return _state == States.Connected;
	}

	public void SignIn()
	{
		// GPGS stays null when the singleton was not found, so this call then does nothing.
		GPGS?.Call("signIn");
	}
	private void OnSignInSuccess(string accountId)
    {
        _state = States.Connected;
		EmitSignal(SignalName.OnPlayerConnect);
		// Player info is only requested after sign-in succeeds, and its result comes back through
		// OnPlayerInfoLoaded.
		GPGS.Call("loadPlayerInfo");
    }
	private void OnSignInFailed(int errorCode)
	{
        _state = States.Error;
		_lastError = errorCode;
	}
	public int GetError()
	{
		return _lastError;
	}
    public States GetState()
    {
        return _state;
    }

	public void UploadScore(int score)
	{
		// Calls made before sign-in, after a failed sign-in, or without the plugin only log an
		// error.
		if (GPGS == null || _state != States.Connected)
		{
			GD.PrintErr("Google Play Game Service is not connected or initialized.");
			return;
		}
		GPGS.Call("submitLeaderBoardScore", LEADERBOARD_ID, score);
	}
	private void OnLeaderboardScoreSubmitted(string leaderboardId)
	{
	}
	private void OnLeaderboardScoreSubmittingFailed(string leaderboardId)
	{
	}
	public void ShowLeaderBoard()
	{
		GPGS.Call("showLeaderBoard", LEADERBOARD_ID);
	}
	public void ShowAllLeaderBoards()
	{
		GPGS.Call("showAllLeaderBoards");
	}
	private void OnPlayerInfoLoaded(string info)
	{
		Json json = new Json();
		// On a parse error or a JSON value that is not an object, _playerInfo keeps its previous
		// value, which is null before the first load.
		var err = json.Parse(info);
		if(err == Error.Ok)
		{
			var data = json.Data;
			if (data.VariantType == Variant.Type.Dictionary)
			{
				_playerInfo = new Dictionary<string, object>();
				Godot.Collections.Dictionary godotDict = data.AsGodotDictionary();
				foreach (var key in godotDict.Keys)
				{
					// Keys are turned into strings, while values stay Godot Variants boxed as
					// object.
					_playerInfo[key.ToString()] = godotDict[key];
				}
			}
		}

	}
	public Dictionary<string, object> GetPlayerInfo()
	{
		return _playerInfo;
	}
	public string GetPlayerId()
	{
        // Gives an empty string while no player info has loaded.
        return _playerInfo?["player_id"]?.ToString() ?? string.Empty;
	}
	private void OnPlayerInfoLoadingFailed()
	{
	}
}
