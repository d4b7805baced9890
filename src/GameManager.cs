/*
 * Central game controller: it is reached through the static Instance set in _Ready, and it drives
 * level setup, end-of-level rewards and scene swaps under the root viewport. InitLevel must run
 * after a level scene is loaded, because it caches that scene's MobManager, WeaponManager,
 * WaveManager and LevelManager. LevelSucceed, GameOver and EndGame read those cached managers, so
 * they assume InitLevel ran first. Scene changes go through deferred calls that free the last
 * child of the root and instantiate a replacement. The static helpers convert between world
 * positions and 128-unit tiles.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public partial class GameManager : Node
{
	public int CoinsCollected { get; private set; } = 0;
	public int DiamondsCollected { get; private set; } = 0;
	public int CurrentLevel { get; set; } = -1;

	private Node currentScene;
	private int mobAlive = 0;

	public static GameManager Instance { get; private set; }

	public static int MobAlive { get; set; }

	private AnimationPlayer animationPlayer;
	private Control endGameModal;
	private Timer endGameTimer;
	private bool isGameOver = false;
	private Label finalCoinsCollectedLabel;

	private MobManager mobManager;
	private WeaponManager weaponsManager;
	private WaveManager waveManager;
	private LevelManager levelManager;

	private PackedScene diamondScene;
	private PackedScene hitComponentScene;

	public const int TileSize = 128;
	public const int LevelTimeOut = 120;

	public const int MaxDiamondsLoot = 10;
	public const int MinCoinsLoot = 100;
	public const int MaxCoinsLoot = 500;

	public const int HpMax = 100;
	public const float DotTick = 5f;

	public const float HpUpdateTick = 1.0f;

	public const float MobToDotRatio = 0.5f;

	private Dictionary<string, PackedScene> _preloadedScenes = new Dictionary<string, PackedScene>();

	private static bool? _isMobilePlatform;
	private static bool? _isDesktopPlatform;

	/// <summary>
	/// The OS name is compared only on the first read and then cached for the process lifetime.
	/// </summary>
	public static bool IsMobilePlatform
	{
		get
		{
			if (!_isMobilePlatform.HasValue)
			{
				var os = OS.GetName();
				_isMobilePlatform = os == "Android" || os == "iOS";
			}
			return _isMobilePlatform.Value;
		}
	}

	public static bool IsDesktopPlatform
	{
		get
		{
			if (!_isDesktopPlatform.HasValue)
			{
				var os = OS.GetName();
				_isDesktopPlatform = os == "Windows" || os == "Linux" || os == "macOS";
			}
			return _isDesktopPlatform.Value;
		}
	}

	public override void _Ready()
	{
		// - init singleton
		Instance = this;

		var viewport = GetTree().Root;
		// The active scene is taken to be the root's last child.
		currentScene = viewport.GetChild(viewport.GetChildCount() - 1);

		// A missing hit component resource fails at startup rather than later, when hits are
		// spawned.
		hitComponentScene = GD.Load<PackedScene>("res://components/hit_component.tscn") ??
								throw new ArgumentNullException("");
	}

	public override void _Process(double delta)
	{
		if (mobManager == null)
		{
		}
	}

	public PackedScene HitComponentScene => hitComponentScene;

	public void InitLevel()
	{
		// - init singletons
		var viewport = GetTree().Root;
		currentScene = viewport.GetChild(viewport.GetChildCount() - 1);

		mobManager = currentScene.GetNode<MobManager>("MobManager") ??
						 throw new NullReferenceException("MobManager introuvable dans la scène courante.");
		weaponsManager = currentScene.GetNode<WeaponManager>("WeaponManager") ??
						 throw new NullReferenceException("WeaponManager introuvable dans la scène courante.");
		waveManager =
			currentScene.GetNode<WaveManager>("WaveManager") ??
			throw new NullReferenceException("WaveManager introuvable dans la scène courante.");
		// Unlike the other managers, which are children of the current scene, the level manager is
		// looked up by the absolute path /root/Level.
		levelManager = currentScene.GetNode<LevelManager>("/root/Level") ??
					   throw new NullReferenceException("LevelManager introuvable dans la scène courante.");
		mobAlive = mobManager.GetChildCount();

		//init level
		int diamondsLootCount = GD.RandRange(0, MaxDiamondsLoot);
		int coinsLootCount = MinCoinsLoot + GD.RandRange(0, MaxCoinsLoot);
		// CurrentLevel must already hold the chosen level id, because it selects the tile map,
		// waves and weapon reward passed to the level manager.
		var levelData = LevelRepository.Instance.Find(CurrentLevel);
		levelManager.Init(CurrentLevel, diamondsLootCount, coinsLootCount, levelData.TileMap, levelData.WavesData, levelData.WeaponReward);
	}

	public Vector2I WorldToMap(Vector2 position)
	{
		return levelManager.WorldToMap(position);
	}

	public Vector2 MapToLocal(Vector2I position)
	{
		return levelManager.MapToLocal(position);
	}

	/// <summary>
	/// Rewards and level data are updated before EndGame, which persists them through
	/// PlayerInfoManager.Save.
	/// </summary>
	public void LevelSucceed()
	{
		var coinsLooted = levelManager.GetCoins();
		var diamondsLooted = levelManager.GetDiamonds();
		// play party animation in level + button to go home
		levelManager.LevelSuccess(diamondsLooted, coinsLooted);

		// update reward only there and not when start game
		PlayerInfoManager.Instance.AddCoins(coinsLooted);
		PlayerInfoManager.Instance.AddDiamonds(diamondsLooted);
		// update player level if needed
		int levelCleared = GameManager.Instance.CurrentLevel;
		bool lastLevel = (levelCleared == LevelRepository.Instance.GetFinalLevel());
		// The player levels up only when clearing their current highest level; replaying an
		// earlier level or clearing the final level leaves it unchanged.
		if (levelCleared == PlayerInfoManager.Instance.Level && !lastLevel)
		{
			PlayerInfoManager.Instance.LevelUp();
		}

		// register level data and star count
		RegisterLevelData(true, levelManager.GetHp(), HpMax);
		EndGame(true);
	}

	public void RegisterLevelData(bool isLevelFinished, int hpLeft, int hpTotal)
	{
		if (!isLevelFinished) return;
		var levelData = new PlayerLevelData();
		levelData.LevelId = CurrentLevel;
		levelData.IsFinished = isLevelFinished;
		int starsEarned = 1;
		// Stars come from the remaining HP fraction: 45/100 gives 1 star, 60/100 gives 2 and
		// 85/100 gives 3.
		float percentageRemaining = (float)hpLeft / hpTotal;
		if (percentageRemaining >= 0.5f) starsEarned = 2;
		if (percentageRemaining >= 0.8f) starsEarned = 3;
		levelData.StarsEarned = starsEarned;
		PlayerInfoManager.Instance.UpdateLevelData(levelData);
	}

	// reload current scene
	public void ResetScene()
	{
		// Deferring runs the swap at idle time, so the scene is not freed while its own callbacks
		// are still running.
		CallDeferred(nameof(DeferredResetScene));
	}

	// GotoScene("res://the_path_to_your_scene.tscn")
	public void GotoScene(string path)
	{
		CallDeferred(nameof(DeferredGotoScene), path);
	}

	private void DeferredGotoScene(string path)
	{
		var viewport = GetTree().Root;
		currentScene = viewport.GetChild(viewport.GetChildCount() - 1);
		currentScene.QueueFree();
		var newScene = GD.Load<PackedScene>(path);
		currentScene = newScene.Instantiate();
		GetTree().Root.AddChild(currentScene);
		GetTree().CurrentScene = currentScene;
	}

	private void DeferredResetScene()
	{
		// The reload reuses the cached currentScene field instead of re-reading the root's last
		// child, so the field must point at the live scene.
		var path = currentScene.SceneFilePath;
		currentScene.QueueFree();
		var newScene = GD.Load<PackedScene>(path);
		currentScene = newScene.Instantiate();
		GetTree().Root.AddChild(currentScene);
		GetTree().CurrentScene = currentScene;
	}

	public void GotoLevel(int level)
	{
		// Every level loads the same master scene; which level gets built depends on CurrentLevel
		// when InitLevel runs.
		string path = "res://Scenes/Levels/LevelMaster.tscn";
		CallDeferred(nameof(DeferredGotoLevel), path);
	}

	public void GotoLevelWithLoading()
	{
		GotoScene("res://scenes/loading_screen.tscn");
	}

	private void DeferredGotoLevel(string path)
	{
		currentScene.QueueFree();
		var newScene = GD.Load<PackedScene>(path);
		currentScene = newScene.Instantiate();
		GetTree().Root.AddChild(currentScene);
		GetTree().CurrentScene = currentScene;
	}

	public void GameOver()
	{
		int diamondsLooted = levelManager.DiamondCollected;
		// A lost game keeps the collected diamonds but passes zero coins.
		levelManager.LevelGameOver(diamondsLooted, 0);

		EndGame(false);
	}

	public void EndGame(bool gameSucceed)
	{
		levelManager.StopParty();
		// QueueFree only frees at the end of the frame, so these managers still pass
		// IsInstanceValid below and their stats can still be read.
		if (IsInstanceValid(weaponsManager)) weaponsManager.QueueFree();
		if (IsInstanceValid(mobManager)) mobManager.QueueFree();
		if (IsInstanceValid(waveManager)) waveManager.Stop();

		//Energy decrease

		PlayerInfoManager.Instance.ConsumeEnergy(GameManager.MaxDiamondsLoot);


		PlayerInfoManager.Instance.Save();



		if (IsInstanceValid(levelManager) && IsInstanceValid(waveManager) && IsInstanceValid(mobManager))
		{
			float gameDuration = levelManager.GetGameDuration();
			int levelId = CurrentLevel;
			int wavesTotal = waveManager.GetTotalWave();
			int waveReached = waveManager.GetCurrentWave();
			int monstersKilled = mobManager.GetKillCount();
			int difficulty = (int)PlayerInfoManager.Instance.CurrentDifficulty;
			// If no player or save id is available, a fresh GUID is sent, so such stats are not
			// linked across games.
			string playerUid = PlayerInfoManager.Instance?.PlayerUniqueId ?? Guid.NewGuid().ToString();
			string gameSaveUid = PlayerInfoManager.Instance?.GameSaveUniqueId ?? Guid.NewGuid().ToString();


			GameStatManager.Instance.SendGameStats(gameDuration, levelId, wavesTotal, waveReached, monstersKilled, difficulty, playerUid, gameSaveUid);

		}

		PlayerInfoManager.Instance.LastGameSucceeded = gameSucceed;
	}

	public void BackMainMenu()
	{
		GotoScene("res://Menu/MainMenu.tscn");
	}

	public string SecondsToMMSS(float totalSeconds)
	{
		// PosMod keeps the result non-negative. For 125.5 seconds this gives 5.5 seconds and 2
		// minutes, formatted as 02:05.50.
		float seconds = Mathf.PosMod(totalSeconds, 60);

		// div entiere
		int minutes = (int)(totalSeconds / 60) % 60; // ennuyeux d'afficher 80 au lieu de 20 mais osef

		return $"{minutes:D2}:{seconds:00.00}";
	}

	public string SecondsToString(float input)
	{
		// The last field is hundredths of a second, not milliseconds: 125.25 gives 02:05:25.
		int minutes = (int)(input / 60);
		int seconds = (int)Mathf.PosMod(input, 60);
		int ms = (int)(Mathf.PosMod(input, 1) * 100);
		return $"{minutes:D2}:{seconds:D2}:{ms:D2}";
	}

	public static Vector2 CenterOnTile(Vector2 position)
	{
		// Truncating to int before tiling means fractional positions such as -0.5 fall in tile 0,
		// not tile -1.
		position.X = ToTileNumber((int)position.X);
		position.Y = ToTileNumber((int)position.Y);

		// Adding 0.5 before scaling gives the tile centre: a position of (200, -200) lands in
		// tiles (1, -2) and returns (192, -192).
		position.X = (position.X + 0.5f) * TileSize;
		position.Y = (position.Y + 0.5f) * TileSize;

		return position;
	}

	public static Vector2 GetTilePosition(Vector2 position)
	{
		// No flooring is applied, so (200, -200) returns the fractional (1.5625, -1.5625).
		return position / TileSize;
	}

	/// <summary>
	/// Rounds down for both signs, as the tile grid does, so -200 and 200 give tile -2 and 1, and 0
	/// through 127 map to tile 0.
	/// </summary>
	private static int ToTileNumber(int position)
	{
		int remainder = position % TileSize;
		if (position > 0)
			position -= remainder;
		else if (remainder != 0)
			position -= remainder + TileSize;
		return position / TileSize;
	}

	private int _lastRewardWeaponId;
	private int _lastRewardLevelId;

	/// <summary>
	/// The ids are stored so the reward scene can read them back through the getters once it has
	/// loaded.
	/// </summary>
	public void LoadRewardScene(int weaponId, int levelId)
	{
		_lastRewardWeaponId = weaponId;
		_lastRewardLevelId = levelId;
		// call deferred to avoid issue if call is during level process
		GotoScene("res://scenes/reward_scene.tscn");
	}

	public void InitWeaponRewardScene(int weaponId, int levelId)
	{
		// The reward scene must sit directly under the root with the name RewardScene.
		var rewardScene = GetNode<RewardScene>("/root/RewardScene") ??
			throw new Exception("RewardScene node not found at '/root/RewardScene'.");
		rewardScene.Init(weaponId, levelId);
	}

	/// <summary>
	/// Unlike GotoScene, this swap runs immediately rather than deferred.
	/// </summary>
	public void LoadMainMapWithPathAnimation(int levelId)
	{
		// - init singletons, remove scene and replace with map
		var viewport = GetTree().Root;
		currentScene = viewport.GetChild(viewport.GetChildCount() - 1);

		// caution, double check orphan nodes as it could be manager nodes instead of real scene node
		currentScene.QueueFree();
		var newScene = GD.Load<PackedScene>("res://scenes/main_map.tscn");
		currentScene =
			newScene.Instantiate<MainMap>() ?? throw new ArgumentNullException("Error can't load main map");

		// - init anim
		var mainmap = currentScene as MainMap;
		if (mainmap != null)
		{
			// The path animation is triggered before the map enters the tree.
			mainmap.TriggerPathAnimation(levelId);
			GetTree().Root.AddChild(currentScene);
			GetTree().CurrentScene = currentScene;
		}
		else
			throw new Exception("Error current scene is not MainMap");
	}

	// liste toutes les tiles de la grille dans un rayon de r de la position d'origine
	public static List<Vector2I> GetTilesInRadius(Vector2I origin, int r)
	{
		var tiles = new List<Vector2I>();

		int baseX = origin.X;
		int baseY = origin.Y;

		// Scans the bounding square and keeps points within Euclidean distance r: r = 1 yields the
		// centre plus its 4 direct neighbours, because diagonals have squared distance 2. A
		// negative r yields an empty list.
		for (int x = baseX - r; x <= baseX + r; ++x)
		{
			for (int y = baseY - r; y <= baseY + r; ++y)
			{
				if (IsInRadius(baseX, baseY, r, x, y))
				{
					tiles.Add(new Vector2I(x, y));
				}
			}
		}

		return tiles;
	}


  	private static bool IsInRadius(float x, float y, int r, float px, float py)
	{
	    float dx = x - px; // delta sur x
	    float dy = y - py; // delta sur y
	    // Squared distances are compared, so no square root is needed and the boundary counts as
	    // inside.
	    return (dx * dx) + (dy * dy) <=  (r*r);
  	}

	public void OnMaxMobsReached()
	{
		GameOver();
	}

	public void OnPlayerConnect()
	{
		// Connectée 
		// show leader board
		var leaderboardButton = GetNodeOrNull<Button>("/root/MainMenu/CanvasLayer/LeaderBoardButton");
		// The button exists only while the main menu is loaded; otherwise the call does nothing.
		if (leaderboardButton == null) return;
		leaderboardButton.Show();
	}

	// Public method to cache a preloaded scene
	public void CachePreloadedScene(string path, PackedScene scene)
	{
		if (scene == null)
			throw new ArgumentNullException(nameof(scene), "Cannot cache null scene for path: " + path);
		// Caching an existing path replaces the earlier scene.
		_preloadedScenes[path] = scene;
	}

	// Public method to get a preloaded scene
	public PackedScene GetPreloadedScene(string path)
	{
		if (_preloadedScenes.ContainsKey(path))
		{
			return _preloadedScenes[path];
		} else
		{
			// Fallback: hard load the scene if not preloaded
			PackedScene scene = ResourceLoader.Load<PackedScene>(path, null, ResourceLoader.CacheMode.Reuse);
			if (scene != null)
			{
				_preloadedScenes[path] = scene;
			}
			return scene;
		}
	}

	// Method to clear preloaded scenes (optional, for memory management)
	public void ClearPreloadedScenes()
	{
		_preloadedScenes.Clear();
	}

	public int GetLastRewardLevelId()
	{
		return _lastRewardLevelId;
	}

	public int GetLastRewardWeaponId()
	{
		return _lastRewardWeaponId;
	}
}
