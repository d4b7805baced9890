/*
 * Collects per-weapon damage totals and shot counts while a level is recorded, then posts them as
 * JSON to a stats endpoint along with session details. StartRecord turns recording on. AddDamages
 * and RegisterShot add to two dictionaries keyed by weapon, and the getters derive totals and
 * shares from the damage dictionary. SendGameStats requires _Ready to have run first, because
 * _Ready creates the HttpRequest child and connects its completion signal to OnRequestCompleted,
 * which re-emits the outcome as ApiRequestCompleted. Reset clears both dictionaries and stops
 * recording.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

public partial class GameStatManager : Node
{
	private const string ApiEndpointUrl = "https://game-stats.example/api/game-data";
	private const string AppSecretPassword = "APP_SECRET_PLACEHOLDER";
	private const string DefaultGameVersion = "1.0.0";

	/// <summary>
	/// Assigned in _Ready, so it stays null until this node enters the scene tree, and any later
	/// instance overwrites it.
	/// </summary>
	public static GameStatManager Instance { get; private set; }

	/// <summary>
	/// Maps a weapon key to its summed damage; only weapons that have received damage appear here.
	/// </summary>
	private Dictionary<int, int> _damages = new();
	private Dictionary<int, int> _shots = new();
	private int _level = 0;
	public bool IsRecording { get; private set; } = false;
	private HttpRequest _httpRequest;

	[Signal]
	public delegate void ApiRequestCompletedEventHandler(long result, long responseCode, string responseBody);

	#region Godot lifecycle methods

	public override void _Ready()
	{
		Instance = this;
		SetupHttpRequest();
	}

	#endregion

	public void StartRecord(int level)
	{
		_level = level;
		IsRecording = true;
	}

	/// <summary>
	/// In debug builds the assert fails if recording has not started; in other builds the damage is
	/// still added.
	/// </summary>
	public void AddDamages(int value, int weaponIndex)
	{
		Debug.Assert(IsRecording, "Error: GameStatManager is not recording");
		if (_damages.ContainsKey(weaponIndex))
			_damages[weaponIndex] += value;
		else
			_damages[weaponIndex] = value;
	}

	/// <summary>
	/// Shots that arrive before StartRecord or after Reset are ignored.
	/// </summary>
	public void RegisterShot(int weaponId)
	{
		if (!IsRecording)
		{
			return;
		}

		if (_shots.ContainsKey(weaponId))
			_shots[weaponId]++;
		else
			_shots[weaponId] = 1;
	}

	#region Getters

	public int GetDamages(int weaponIndex)
	{
		if (_damages.ContainsKey(weaponIndex))
			return _damages[weaponIndex];
		return 0;
	}

	public string GetDamagesString()
	{
		return string.Join(",", _damages.Select(d => $"{d.Key}:{d.Value}"));
	}

	public int GetTotalDamages()
	{
		int total = 0;
		foreach (var item in _damages)
			total += item.Value;
		return total;
	}

	/// <summary>
	/// Each weapon's share of all damage, e.g. damages {1:30, 2:90} give {1:25, 2:75}. Returns an
	/// empty dictionary when the total is zero, which avoids dividing by zero.
	/// </summary>
	public Dictionary<int, float> GetDamagesPercents()
	{
		var percentages = new Dictionary<int, float>();
		var totalDamages = GetTotalDamages();

		if (totalDamages == 0)
			return percentages;

		foreach (var item in _damages)
			percentages[item.Key] = ((float)item.Value * 100) / totalDamages;

		return percentages;
	}

	/// <summary>
	/// Returns the live key collection, so enumerating it while damage is added for a new weapon
	/// throws.
	/// </summary>
	public IEnumerable<int> GetAllWeaponIndices() => _damages.Keys;

	#endregion

	public void Reset()
	{
		IsRecording = false;
		_damages.Clear();
		_shots.Clear();
		_level = 0;
	}

	#region API Integration

	private void SetupHttpRequest()
	{
		_httpRequest = new HttpRequest();
		AddChild(_httpRequest);

		// Completion is routed through a lambda to OnRequestCompleted; if the connection fails,
		// the throw makes _Ready fail instead of leaving requests without a handler.
		var error = _httpRequest.Connect(HttpRequest.SignalName.RequestCompleted, Callable.From((long result, long responseCode, string[] headers, byte[] body) => OnRequestCompleted(result, responseCode, headers, body)));
		
		if (error != Error.Ok)
			throw new ArgumentException($"Error connecting HttpRequest signal: {error}");
	}

	private string GetGameVersion()
	{
		// Falls back to the default when the setting is missing or is not a string.
		Variant versionVariant = ProjectSettings.GetSetting("application/config/version");
		if (versionVariant.VariantType == Variant.Type.String)
		{
			return versionVariant.AsString();
		}
		return DefaultGameVersion;
	}

	private string GetOsVersion()
	{
		var osName = OS.GetName();
		var osVersion = OS.GetVersion();
		return osName + " " + osVersion;
	}

	private string GenerateAuthToken()
	{
		// HMAC-SHA256 keyed and fed with the same value, written as lowercase hex without dashes,
		// so every request sends the same token.
		using var myHmacsha256 = new HMACSHA256(Encoding.UTF8.GetBytes(AppSecretPassword));
		var byteArray = myHmacsha256.ComputeHash(Encoding.UTF8.GetBytes(AppSecretPassword));
		return BitConverter.ToString(byteArray).Replace("-", "").ToLowerInvariant();
	}

	/// <summary>
	/// JSON object keys must be strings, so weapon ids are converted before serialization.
	/// </summary>
	private Dictionary<string, int> GetWeaponDamagesAsStringKeys()
	{
		var stringKeyDamages = new Dictionary<string, int>();
		foreach (var item in _damages)
		{
			stringKeyDamages[item.Key.ToString()] = item.Value;
		}
		return stringKeyDamages;
	}

	private Dictionary<string, int> GetWeaponShotsAsStringKeys()
	{
		var stringKeyShots = new Dictionary<string, int>();
		foreach (var item in _shots)
		{
			stringKeyShots[item.Key.ToString()] = item.Value;
		}
		return stringKeyShots;
	}

	public void SendGameStats(float gameDuration, int levelId, int totalWaves, int wavesAchieved, int enemiesKilled,
		int difficultyId, string playerUniqueId, string gameSaveUniqueId)
	{
		if (_httpRequest == null)
		{
			throw new NullReferenceException("HttpRequest not initialized");
		}

		// Get player ID from GooglePlayServiceManager if available
		string playerId = "0000";
		GooglePlayServiceManager googlePlayManager = GooglePlayServiceManager.Instance;
		if (googlePlayManager != null && googlePlayManager.IsPlayerConnected())
		{
			string retrievedPlayerId = googlePlayManager.GetPlayerId();
			if (!string.IsNullOrEmpty(retrievedPlayerId))
			{
				playerId = retrievedPlayerId;
			}
		}

		var requestData = new
		{
			playerId = playerId,
			osVersion = GetOsVersion(),
			gameVersion = GetGameVersion(),
			updatedAt = DateTime.UtcNow.ToString("o"),
			gameDuration = gameDuration,
			weaponDamages = GetWeaponDamagesAsStringKeys(),
			weaponShots = GetWeaponShotsAsStringKeys(),
			totalWaves = totalWaves,
			wavesAchieved = wavesAchieved,
			enemiesKilled = enemiesKilled,
			levelId = levelId,
			difficultyId = difficultyId,
			playerUniqueId = playerUniqueId ?? string.Empty,
			gameSaveUniqueId = gameSaveUniqueId ?? string.Empty
		};

		var jsonData = JsonConvert.SerializeObject(requestData);
		var authToken = GenerateAuthToken();
		var headers = new[]
		{
			"Content-Type: application/json",
			$"X-Auth-Token: {authToken}"
		};
		
		// The project setting overrides the built-in URL; any error from Request, such as one
		// already in progress, is thrown.
		var error = _httpRequest.Request((string)ProjectSettings.GetSetting("game_stats/api_endpoint_url", ApiEndpointUrl), headers, HttpClient.Method.Post, jsonData);
		
		if (error != Error.Ok)
		{
			throw new Exception($"Failed to send game stats request: {error}");
		}
	}

	private void OnRequestCompleted(long result, long responseCode, string[] headers, byte[] body)
	{
		var responseBody = string.Empty;
		if (body != null && body.Length > 0)
		{
			responseBody = Encoding.UTF8.GetString(body);
		}

		// A result of zero means the transport succeeded, and only status 200 counts as success;
		// the asserts act only in debug builds.
		if (result == 0)
		{
			if (responseCode == 200)
			{
				Debug.Assert(true, $"Game stats successfully sent to API");
			}
			else
			{
				Debug.Assert(false, $"API returned error code: {responseCode}");
			}
		}
		else
		{
			Debug.Assert(false, $"HTTP request failed with result: {result}");
		}

		// Emitted for every outcome, with the body decoded as UTF-8 or left empty.
		EmitSignal(SignalName.ApiRequestCompleted, result, responseCode, responseBody);
	}

	#endregion
}
