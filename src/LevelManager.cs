using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Godot;

///<summary>
/// Class to manage the level.
///</summary>
public partial class LevelManager : Node2D
{
	[Signal]
	public delegate void TileMapLayerLoadedEventHandler();

	[Export]
	public Godot.Collections.Dictionary<string, float> LootTableRate { get; set; } = new Godot.Collections.Dictionary<string, float>();
    [Export]
    public int MobLevel { get; set; } = 0;
	private MobManager _mobManager;

	private WaveManager _waveManager;
	private WeaponManager _weaponManager;
	private CameraVS _camera;
	private UIControl _uiControl;

	private AnimationPlayer _uxAnimator;

	private float _gameDuration = 0.0f;

	public int DiamondCollected { get; private set; } = 0;

	// true if the game is running
	private bool _partyRunning = true;

	private bool _nextWaveTriggered = false;

    // Variable pour gérer le nombre de diamants par niveau
    private int _diamonds = 0;
    private int _coins = 0;
    private int _level = 0;
    private int _hp = 0;
    private WavesData _waves;
    private TileMapContainer _tileMapContainer;
    private Node2D _diamondsContainer;
    private double _processDot = 0;
    private double _processHp = 0;
    private int _rewardWeaponId = 0;

    ///<summary>
    /// Method called when the node is ready.
    ///</summary>
    public override void _Ready()
    {
		// Initialize all manager and camera
		_mobManager = GetNodeOrNull<MobManager>("MobManager") ?? throw new NullReferenceException("MobManager not found");
		_waveManager = GetNodeOrNull<WaveManager>("WaveManager") ?? throw new NullReferenceException("WaveManager not found");
		_camera = GetNodeOrNull<CameraVS>("CameraVS") ?? throw new NullReferenceException("Camera not found");
		_weaponManager = GetNodeOrNull<WeaponManager>("WeaponManager") ?? throw new NullReferenceException("WeaponManager not found");
		_uiControl = GetNodeOrNull<UIControl>("CanvasLayer/UIControl") ?? throw new NullReferenceException("UIControl not found");

		// The tree is unpaused in case the previous scene left it paused.
		GetTree().Paused = false;

		GameManager.Instance.InitLevel();
	}

	/// <summary>
	/// Initialize the level manager with the level data.
	/// </summary>
	/// <param name="level"></param>
	/// <param name="diamonds"></param>
	/// <param name="coins"></param>
	/// <exception cref="ArgumentNullException"></exception>
	public void Init(int level, int diamonds, int coins, string tileMapContainer, WavesData waves, int rewardWeaponId)
	{
		_level = level;
		_diamonds = diamonds;
		_coins = coins;
		_waves = waves;
		_rewardWeaponId = rewardWeaponId;

		// Each level starts from a base of 100 HP before equipment bonuses are applied.
		_hp = GameManager.HpMax;
		_hp = EquipmentManager.Instance.ApplyHpBonus(_hp);

		// LOAD TILEMAP AND ADD IT TO THE SCENE
		// Load from a scene containing all required elements
		var levelScene = GD.Load<PackedScene>($"res://scenes/levels/{tileMapContainer}.tscn");
		// In release builds the assert is stripped, and a missing scene fails on the Instantiate
		// call below instead.
		Debug.Assert(levelScene != null, $"Error: {tileMapContainer} not found in the scenes/levels/");

		_tileMapContainer = levelScene.Instantiate<TileMapContainer>() ?? throw new ArgumentNullException("Eror tilemap container fail to be instanciate");
		AddChild(_tileMapContainer);

		// The tile map is moved to child index 0 so it is drawn first, behind the managers and the
		// diamonds container added later.
		MoveChild(_tileMapContainer, 0);

		// Récupérer les couches de la TileMap
		TileMapLayer ground = _tileMapContainer.GetGround();
		Debug.Assert(ground != null, "Error: Ground not found");
		TileMapLayer walls = _tileMapContainer.GetWalls();
		Debug.Assert(walls != null, "Error: Walls not found");
		
		// Dropped diamonds are parented to this container, so it has to exist before any mob can
		// die.
		_diamondsContainer = new Node2D();
		_diamondsContainer.Name = "DiamondsContainer";
		AddChild(_diamondsContainer);

		// Vérifie si le tableau _waves contient des éléments
		Debug.Assert(_waves.WaveChapters.Any(), "Error: waves array should not be empty");

		// Initialise le gestionnaire de vagues
		_waveManager.Init(_tileMapContainer, _waves);

		// Initialise le gestionnaire d'armes et passe la référence du GroundTileMap
		_weaponManager.Init(_tileMapContainer);

		// Initialise le gestionnaire de monstres
		_mobManager.Init(_tileMapContainer);

		RepartRewards();

		// Center the camera on the level
		_camera.CenterCamera(_tileMapContainer);
		_camera.CalculateCameraBounds(GetGroundDimensions());

		GameStatManager.Instance.StartRecord(level);

		InitWeaponsAmmo();

		InitCooldownMask();

	}

	/// <summary>
	/// Initialize the weapons ammo in the UI.
	/// </summary>
	private void InitWeaponsAmmo()
	{
		for(int i = 0; i < _weaponManager.Weapons.Count(); i++)
		{
			_uiControl.UpdateAmmo(i, _weaponManager.Weapons.ElementAt(i)?.Ammo ?? 0);
		}
	}

	/// <summary>
	/// Set the coins for the level.
	/// </summary>
	/// <param name="coins"></param>
	public void SetCoins(int coins)
	{
		_coins = coins;
	}

	/// <summary>
	/// Get the reward weapon id.
	/// </summary>
	/// <returns></returns>
	public int GetRewardWeaponId()
	{
		return _rewardWeaponId;
	}

	/// <summary>
	/// Method to add coins to the level.
	/// </summary>
	/// <param name="coins"></param>
	public void AddCoins(int coins)
	{
		_coins += coins;
	}

	/// <summary>
	/// Method to increment the number of diamonds in the level.
	///</summary>
	public void IncrementDiamonds()
	{
		_diamonds++;
	}

	///<summary>
	/// Method called when a mob is killed.
	///</summary>
	///<param name="vermine"></param>
	public void OnMobDied(Vermine vermine)
	{
		DropDiamondScene(vermine);
	}

	/// <summary>
	/// Method to drop a diamond on the ground when a mob is killed.
	///</summary>
	///<param name="vermine"></param>
	private void DropDiamondScene(Vermine vermine)
	{
		// Only mobs carrying diamonds drop a pickup. Their diamond count is added only when the
		// scene instance is a Node2D.
		if (vermine.Diamonds > 0)
		{

			var diamondInstance = GD.Load<PackedScene>("res://entity/neutral/Diamond.tscn").Instantiate();
			_diamondsContainer.AddChild(diamondInstance);

			// Sécurisation du cast
			if (diamondInstance is Node2D diamondNode)
			{
				diamondNode.GlobalPosition = vermine.GlobalPosition;
				// Ajouter les diamants au compteur de la wave
				_diamonds += vermine.Diamonds;
			}
			else
			{
				GD.PrintErr("Error: Diamond is not a Node2D");
			}
		}
	}

	///<summary>
	/// Check if the tile is ground and not a wall.
	///</summary>
	///<param name="tilePosition"></param>
	///<returns></returns>
	public bool TileIsGroundAndNotWall(Vector2I tilePosition)
	{
		// Return true if the tile is ground and not a wall, depending on TileMap layers.
		return _tileMapContainer.GetGround().GetCellSourceId(tilePosition) != -1 && _tileMapContainer.GetWalls().GetCellSourceId(tilePosition) == -1;

	}

	///<summary>
	/// Get the ground cells.
	///</summary>
	///<returns></returns>
	public IEnumerable<Vector2I> GetGround()
	{
		return _tileMapContainer.GetGround().GetUsedCells();
	}

	///<summary>
	/// Get the ground dimensions.
	///</summary>
	///<returns></returns>
	public Vector2I GetGroundDimensions()
	{
		var groundRect = _tileMapContainer.GetGround().GetUsedRect();
		var groundCellSize = _tileMapContainer.GetGround().TileSet.TileSize;
		return new Vector2I(groundRect.Size.X * groundCellSize.X, groundRect.Size.Y * groundCellSize.Y);
	}

	///<summary>
	/// Get the coins.
	///</summary>
	///<returns></returns>
	public int GetCoins()
	{
		return _coins;
	}

	///<summary>
	/// Get the diamonds.
	///</summary>
	///<returns></returns>
	public int GetDiamonds()
	{
		return _diamonds;
	}

	/// <summary>
	/// Repart the diamonds and coins rewards to the chapters.
	/// </summary>
	public void RepartRewards()
	{
		_waveManager.RepartRewards(_diamonds, _coins, _waves.WaveChapters);
		_diamonds = 0;
		_coins = 0;
	}

	///<summary>
	/// Stop the game.
	///</summary>
	public void StopParty()
	{
		_partyRunning = false;
	}

	/// <summary>
	/// Clears every weapon's cooldown mask to 0 at the start of the level.
	/// </summary>
	public void InitCooldownMask()
	{
		for(int i = 0; i < _weaponManager.GetCooldowns().Count(); i++)
		{
			_uiControl.UpdateCooldownMask(i, 0.0f);
		}
	}

	///<summary>
	/// Update the cooldown mask in the UI.
	///</summary>
	public void UpdateCoolDownMask()
	{
		var cooldowns = _weaponManager.GetCooldowns();

		for(int i = 0; i < cooldowns.Count(); i++)
		{
			var timer = cooldowns.ElementAt(i);
			// Timers that have finished are skipped, so the mask keeps the last fraction that was
			// sent for them.
			if(timer.TimeLeft == 0)
			{
				continue;
			}
			var originalDuration = timer.WaitTime;
			var currentTime = timer.TimeLeft;

			// Fraction of the cooldown still remaining, from 1 at the start down towards 0. A 4 s
			// timer with 1 s left gives 0.25.
			_uiControl.UpdateCooldownMask(i, (float)(currentTime / originalDuration));
		}
	}

	/// <summary>
	/// Update the ammo in the UI.
	/// </summary>
	/// <param name="buttonId"></param>
	/// <param name="ammo"></param>
	public void UpdaAmmoUIControl(int buttonId, int ammo)
	{
		_uiControl.UpdateAmmo(buttonId, ammo);
	}

	/// <summary>
    /// Method called every frame.
    /// </summary>
    /// <param name="delta"></param>
    public override void _Process(double delta)
    {
		// on met à jour le timer global
		if(_partyRunning)
		{
			_gameDuration += (float)delta;
		}

		if (_mobManager == null) return;

        int mobsAlive = _mobManager.GetMobsCount();

        // Cas spécial pour BossMap1 : gérer les waves jusqu'à ce que le boss soit mort
        if (_tileMapContainer != null && _tileMapContainer.IsBossMap)
        {
            // Vérifie s'il y a encore des bosses en vie dans tout l'arbre (récursif)
            if (!HasAliveBosses() && mobsAlive == 0)
            {
                GameManager.Instance.LevelSucceed();
                return;
            }

            // Si le boss est encore vivant mais tous les monstres sont morts, gère les waves par boucle
            if (HasAliveBosses() && mobsAlive == 0 && _waveManager != null)
            {
                if (!_nextWaveTriggered)
                {
                    _waveManager.StartNextWaveLoop();   // gère _currentLoop et _currentWave
                    _nextWaveTriggered = true;
                }
            }
        }
        else
        {
            // Cas normal
            if (mobsAlive == 0 && _waveManager != null)
            {
                if (_waveManager.IsLastWave())
                {
                    GameManager.Instance.LevelSucceed();
                    return;
                }

                if (!_nextWaveTriggered)
                {
                    _waveManager.StartNextWave();
                    _nextWaveTriggered = true;
                }
            }
        }

        // Reset flag seulement s'il y a des mobs en vie
        if (mobsAlive > 0)
        {
            _nextWaveTriggered = false;
        }

        // Gestion des DOT sur les mobs
        int totalDamage = _mobManager.GetMobDot();

        _processDot += delta;
        if (_processDot >= GameManager.DotTick)
        {
            _hp -= totalDamage;
            _uiControl.UpdateFullHp(_hp, totalDamage);
            _processDot = 0;
        }

        // The HP bar preview refreshes once per second and shows the HP left after the next DOT
        // tick, without changing _hp.
        _processHp += delta;
        if (_processHp >= GameManager.HpUpdateTick)
        {
            _uiControl.UpdateHpMinusDot(_hp, totalDamage);
            _processHp = 0;
        }

        // Vérifier si le joueur est mort
        if (_hp <= 0)
        {
            GameManager.Instance.GameOver();
        }

        // Mise à jour interface
        UpdateInterface();
    }

    /// <summary>
    /// Method to update the interface.
    /// </summary>
    public void UpdateInterface()
    {
		if(_uiControl == null) return;
		
        UpdateCoolDownMask();
    }

    ///<summary>
    /// Check if the game is running.
    /// </summary>
    /// <returns></returns>
    public bool IsPartyRunning()
    {
        return this._partyRunning;
    }

    /// <summary>
    /// Get the cell vector at the current position.
    /// </summary>
    /// <param name="currentPosition"></param>
    /// <returns></returns>
    public Vector2I GetCellV(Vector2 currentPosition)
    {
        return _tileMapContainer.LocalToMap(currentPosition);
    }

	/// <summary>
	/// Update the level.
	/// </summary>
	public void OnNextWave()
	{
		if (!_partyRunning || _waveManager == null) return;
	}

	/// <summary>
	/// Update the wave bar.
	/// </summary>
	public void UpdateWaveBar()
	{
		_uiControl.UpdateWaveBar(_waveManager.GetWaveIndex(), _waveManager.GetWaveCount());
	}

	/// <summary>
	/// Method called when the level is successful.
	/// </summary>
	/// <param name="diamondsCollected"></param>
	/// <param name="coinsCollected"></param>
	public void LevelSuccess(int diamondsCollected, int coinsCollected)
	{
        int currentWave = _waveManager.GetCurrentWave();
        int totalWaves = _waveManager.GetTotalWave();
        int kills = _mobManager.GetKillCount();
		_uiControl.DisplaySuccessGame(diamondsCollected, coinsCollected, currentWave, totalWaves, kills);
	}

	/// <summary>
	/// Check if the level is the first time finishing the level.
	/// </summary>
	/// <returns></returns>
	public bool IsFirstTimeFinishingLevel()
	{
		return PlayerInfoManager.Instance.Level == _level + 1;
	}

	/// <summary>
	/// Method called when the level is a game over.
	/// </summary>
	/// <param name="diamondsCollected"></param>
	/// <param name="coinsCollected"></param>
	public void LevelGameOver(int diamondsCollected, int coinsCollected)
	{
        int currentWave = _waveManager.GetCurrentWave();
        int totalWaves = _waveManager.GetTotalWave();
        int kills = _mobManager.GetKillCount();
		_uiControl.DisplayGameOver(diamondsCollected, coinsCollected, currentWave, totalWaves, kills);
	}

	/// <summary>
	/// Method called when the boss is dead.
	/// </summary>
	public void OnBossDied()
	{
		//Display an animation before swinching the level
		_tileMapContainer.PlayBossDeathLevelAnimation();

	}

	/// <summary>
	/// Method called when the boss death level animation is finished.
	/// </summary>
	public void OnBossDeathLevelAnimationFinished()
	{
		GameManager.Instance.GotoScene("res://scenes/outro.tscn");
	}

	/// <summary>
	/// Get the IHitable at the tile position.
	/// </summary>
	/// <param name="tile"></param>
	/// <returns></returns>
    public List<IHitable> GetIHitable(Vector2I tile)
    {
        IHitable hit;

		IEnumerable<Node2D> mobsInTile = new List<Vermine>();
		List<IHitable> ret = new List<IHitable>();

		if(_mobManager != null)
		{
			mobsInTile = _mobManager.GetMobsOnTile(tile);

			foreach(var mob in mobsInTile)
			{
				var hitable = mob as IHitable;
				if (hitable != null) ret.Add(hitable);

			}
		}

		// The path assumes the instantiated tile map container node is named "TileMapContainer".
		// If it is not found, only mobs are returned.
		var entityContainer = GetNodeOrNull<Node2D>("TileMapContainer/EntityContainer");
		if (entityContainer != null)
		{
			foreach (var child in entityContainer.GetChildren())
			{
				if (child != null && GodotObject.IsInstanceValid(child) && (child as IHitable) != null)
				{
					hit = child as IHitable;

					var boss = child as IBoss;
					if(boss != null && boss.IsDead())
					{
						// skip boss if already dead (dissolution in progress)
						continue;
					}


					var node2D = child as Node2D;
					if(node2D != null)
					{
	
						Vector2I cell = WorldToMap(node2D.GlobalPosition);
						if(cell == tile)
						{
							ret.Add(hit);
						}
					}
				}
			}
		}

        return ret;
    }

	///<summary>
	/// Convert the world position to the map position.
	///</summary>
	///<param name="worldPosition"></param>
	///<returns></returns>
    public Vector2I WorldToMap(Vector2 worldPosition)
    {
        return _tileMapContainer.LocalToMap(worldPosition);
    }

    ///<summary>
    /// Convert the map position to the local position.
    ///</summary>
    ///<param name="mapPosition"></param>
    ///<returns></returns>
    public Vector2 MapToLocal(Vector2I mapPosition)
    {
        return _tileMapContainer.MapToLocal(mapPosition);
    }

    /// <summary>
    /// Get the game duration.
    /// </summary>
    /// <returns></returns>
    public float GetGameDuration()
    {
        return _gameDuration;
    }

    /// <summary>
    /// Add the HP to the level.
    /// </summary>
    /// <param name="hp"></param>
    internal void AddHp(int hp)
    {
        _hp += hp;
    }

    /// <summary>
    /// Get the HP of the level.
    /// </summary>
    /// <returns></returns>
    internal int GetHp()
    {
        return _hp;
    }

    /// <summary>
    /// Get the level.
    /// </summary>
    /// <returns></returns>
    public int GetLevel()
    {
        return _level;
    }

    /// <summary>
    /// Focus the camera on the first mob.
    /// as such it also update camera position on the first mob.
    /// </summary>
    /// <returns>true is focus was updated. <br/> no new mobs where generated
    /// </returns>
    public bool FocusCameraOnEnemy()
    {
        Vermine mob = _mobManager.GetFirstMob();
        if(mob == null)
        {
            return false;
        }

        _camera.Position = mob.GlobalPosition;

        return true;
    }

    ///<summary>
	/// Check if there is still live bosses
    ///</summary>
	///<returns>true if there is at least one boss. <br />false if no more boss</returns>
    private bool HasAliveBosses()
    {
        if (_tileMapContainer == null)
            return false;

        return HasAliveBossesRecursive(_tileMapContainer);
    }

    /// <summary>
    /// Depth-first search of the whole subtree, stopping at the first IBoss that is not dead.
    /// </summary>
    private bool HasAliveBossesRecursive(Node node)
    {
        // Si l'objet est un boss et n'est pas mort → on renvoie true
        if (node is IBoss boss && !boss.IsDead())
        {
            return true;
        }

        // On regarde tous les enfants
        foreach (Node child in node.GetChildren())
        {
            if (HasAliveBossesRecursive(child))
                return true;
        }

        // Sinon → false
        return false;
    }
}
