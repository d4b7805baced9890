using Godot;
using Godot.Collections;
using static VerminSlayer2.service.DamageManager;

public partial class VermineBombe : WeaponBase, IRangeable, IDamageable, IAerialDropable
{
	const double WaveSpawn = 0.3;
	public int BasePower = 2;
	public int BaseDamages { get; set; } = 500;
	public int Range { get; set; }
	private int _power;
	private Timer _endLifeTimer;
	private Timer _explodeTimer;

	private bool _hasExploded = false;

	[Export] public AudioStreamPlayer BombeSoundPlayer { get; set; }

	// Bombe blast scene
	private PackedScene _bombeBlastScene;
	private Node _bombeBlastContainer;

	// sprite
	private AnimatedSprite2D _sprite;

	// Mob manager
	private MobManager _mobManager;

	// Level manager
	private LevelManager _levelManager;

	public override DamageType DamageType { get; set; } = DamageType.Explosive;




	public override string GetTextData()
	{
		return $"damages: {MinDamage}-{MaxDamage}, ammos: {Ammo}, cooldown {Cooldown:F1}s";
	}

	public override void _Ready()
	{
		// Using a PackedScene GameManager is faster than loading
		_bombeBlastScene = GameManager.Instance.GetPreloadedScene("res://entity/weapons/VermineBlast.tscn");
		if (_bombeBlastScene == null)
			throw new System.ArgumentNullException("Error: AtomicBombeBlastScene not found");
		_bombeBlastContainer = GetNode<Node>("BombeBlastContainer");
		if (_bombeBlastContainer == null)
			throw new System.ArgumentNullException("Error: BombeBlastContainer not found");

		_sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
		_explodeTimer = GetNode<Timer>("ExplodeTimer") ?? throw new System.ArgumentNullException("Error timer not set");
		_endLifeTimer = GetNode<Timer>("EndLifeTimer") ?? throw new System.ArgumentNullException("Error timer not set");

		_mobManager = GetNode<MobManager>("/root/Level/MobManager");
		if (_mobManager == null)
			throw new System.ArgumentNullException("Error: MobManager not found");

		_levelManager = GetNode<LevelManager>("/root/Level");
		if (_levelManager == null)
			throw new System.ArgumentNullException("Error: LevelManager not found");

		_explodeTimer.Start();
	}


	public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
	{
		// Use SafeValue and pass it to the base Init
		string safeName = string.IsNullOrEmpty(weaponName) ? "Atomic Bombe" : weaponName;
		string safeDescription = string.IsNullOrEmpty(description) ? "Inflicts heavy damage to all enemies in the area" : description;
		// Because 0 means "use the default 8", frame 0 itself can never be requested.
		int safePreview = (previewSpriteFrame == 0) ? 8 : previewSpriteFrame;

		// Base Init runs first so Quality is set before the stats are derived from it.
		base.Init(quality, level, safeName, safeDescription, safePreview);
		// VerminBombe specific
		UpdateCooldown();
		UpdateDamages();
		UpdateAmmo();
		UpdatePower();
	}

	// === Behavior utility methods ===
	public void MultiplyDamages(int factor)
	{
		MinDamage *= factor;
		MaxDamage *= factor;
	}

	public void MultiplyRange(int factor)
	{
		Range *= factor;
	}

	public int GetRange()
	{
		return Range;
	}

	// === Level & Quality Progression ===
	public override void LevelUp()
	{
		base.LevelUp();
		UpdateCooldown();
	}

	public override void QualityUp()
	{
		base.QualityUp();
		UpdateAmmo();
		UpdatePower();
		UpdateDamages();
	}

	private void UpdateCooldown()
	{
		// The cast truncates, so a cooldown of 2.7 shows as 2.
		SetStat(VSConstManager.WeaponStat.Cooldown, (int)Cooldown);
	}

	private void UpdateDamages()
	{
		// Quality 0 gives 500 and quality 1 gives 1000. The min/max spread then uses integer
		// division, so 1000 becomes 875-1125 and the icon shows 1000.
		int baseDmg = BaseDamages + (BaseDamages * Quality);
		MinDamage = baseDmg - baseDmg / 8; // 87.5%
		MaxDamage = baseDmg + baseDmg / 8; // 112.5%

		SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
	}

	private void UpdateAmmo()
	{
		// Quality 0 gives 1 ammo.
		Ammo = base.Quality + 1;
		SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
	}

	private void UpdatePower()
	{
		// Quality 0 gives 2 and quality 2 gives 8. Range is both the ring count and the blast
		// power.
		Range = base.Quality * 3 + BasePower;

		SetStat(VSConstManager.WeaponStat.Range, Range);
	}

	/// <summary>
	/// Timer timeout and GetHit both lead here; the flag makes the first one win, so the bomb
	/// explodes only once.
	/// </summary>
	private void OnExplodeTimerTimeout()
	{
		if (_hasExploded)
			return;
		_hasExploded = true;
		Explode();
	}

	private void Explode()
	{
		BombeSoundPlayer.Play();
		CreateWaveExplosion();
		// The last ring starts at Range * WaveSpawn, so this lifetime is twice that. For example,
		// Range 5 gives 3.0 s, with the last wave at 1.5 s. Freeing the bomb also frees its wave
		// timers and the blasts under its container.
		_endLifeTimer.WaitTime = (Range * 2) * WaveSpawn; // loading time convert to second
		_endLifeTimer.Start();
	}

	private void OnLifeTimerEnded()
	{
		QueueFree();
	}

	public void OnAnimationFinished()
	{
		_sprite.Hide();
	}

	// ========================
	// Create EXPLODE WAVE
	// ========================
	private void CreateWaveExplosion()
	{
		Vector2I center = GameManager.Instance.WorldToMap(GlobalPosition);
		for (int r = 0; r <= Range; r++)
		{
			// Récup toutes les cases qui sont exactement sur ce "cercle" de rayon r
			Array<Vector2I> waveTiles = GetTilesAtExactRadius(center, r);
			// waveTiles contient les cases appartenant à "l’anneau" r
			waveTiles = RemoveTilesNotGround(waveTiles);
			if (waveTiles.Count > 0)
			{
				// Start(0) would keep the timer's default wait, so the centre ring is spawned at once.
				if (r == 0)
				{
					CreateExplosionWave(waveTiles);
					continue;
				}

				// The timer must be a child to tick, and it is freed along with the bomb.
				Timer wave = new Timer();
				AddChild(wave); // pour qu'il existe dans la scène
				// waveTiles is declared inside the loop, so each callback captures its own ring.
				wave.Connect(Timer.SignalName.Timeout, Callable.From(() => CreateExplosionWave(waveTiles)));
				wave.OneShot = true;
				wave.Start(r * WaveSpawn);
				// Explosion ("vague") from the inner circle to the outer circle
			}
		}
	}

	/// <summary>
	/// The idea is first to remove tiles where away from ground
	/// </summary>
	/// <returns>The tiles not ground.</returns>
	/// <param name="tiles">Tiles.</param>
	private Array<Vector2I> RemoveTilesNotGround(Array<Vector2I> tiles)
	{
		Array<Vector2I> tilesGround = new Array<Vector2I>();
		foreach (Vector2I tile in tiles)
		{
			if (_levelManager.TileIsGroundAndNotWall(tile))
			{
				tilesGround.Add(tile);
			}
		}
		return tilesGround;
	}
	/// <summary>
	/// Retourne toutes les cases situées exactement à une distance 'radius' du 'origin'
	/// pour former l’anneau (cercle) souhaité.
	/// </summary>
	private Array<Vector2I> GetTilesAtExactRadius(Vector2I origin, int radius)
	{
		Array<Vector2I> waveTiles = new Array<Vector2I>();

		// Rayon 0 => on retourne juste la case d’origine
		if (radius == 0)
		{
			waveTiles.Add(origin);
			return waveTiles;
		}

		// Parcours d’un carré de côté 2*radius autour d’origin
		for (int dx = -radius; dx <= radius; dx++)
		{
			for (int dy = -radius; dy <= radius; dy++)
			{
				// Calcul approché du "cercle" : on vérifie la distance euclidienne
				int dist = Mathf.RoundToInt(Mathf.Sqrt(dx * dx + dy * dy));
				if (dist == radius)
				{
					Vector2I tile = origin + new Vector2I(dx, dy);
					waveTiles.Add(tile);
				}
			}
		}

		return waveTiles;
	}

	private void CreateExplosionWave(Array<Vector2I> waveTiles)
	{
		// Parcours de toutes les positions
		foreach (Vector2I tile in waveTiles)
		{
			VermineBlast explosion = _bombeBlastScene.Instantiate<VermineBlast>()
				?? throw new System.ArgumentNullException();
			explosion.Id = Id;
			_bombeBlastContainer.AddChild(explosion);

			// Convertit la case en coordonnées "monde" via MapToLocal
			// restranch  à la position du bombe pour avoir la distance exacte
			Vector2 explosionPos = GameManager.Instance.MapToLocal(tile);
			// Blasts live under a child of the bomb, so they take a position relative to the bomb.
			Vector2 blastLocalPos = explosionPos - Position;

			explosion.Init(blastLocalPos, MinDamage, MaxDamage, this.Range);
		}
	}

	public void GetHit()
	{
		if (_hasExploded)
			return;
		_hasExploded = true;
		Explode();
	}

	// ====== Admin Zone ======
	public void OnResetDataButtonPressed()
	{
		PlayerInfoManager.Instance.Reset();
		// Save right away so the reset persists.
		PlayerInfoManager.Instance.Save();
	}

	public void OnSetAdminDataButtonPressed()
	{
		PlayerInfoManager.Instance.InitializeTestData();
		PlayerInfoManager.Instance.Save();
	}
	public void OnBackButtonPressed()
	{
		GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
	}
}
