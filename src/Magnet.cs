using System.Collections.Generic;
using Godot;
using VerminSlayer2.service;

[ScriptPath("res://entity/weapons/Magnet.cs")]
public partial class Magnet : WeaponBase, IRangeable, ILifeTimeable
{
	[Export] public float BaseLifeTime { get; set; } = 15.0f;
	[Export] public float BaseCooldown { get; set; } = 5f;
	[Export] public int Range { get; set; } = 15;
	[Export] public float BaseDuration { get; private set; } = 15f;

	public float LifeTime { get; set; } = 15.0f;
	private RayCast2D _ray;
	private PackedScene _flareScene;
	private Timer _endLifeTimer;
	private Timer _activationTimer;
	private WeaponManager _weaponManager;
	private AnimatedSprite2D _animatedSprite;
	private double lastTick = 0;
	private double shineInterval = 5;
	private LevelManager _levelManager;
	private Node _flareContainer;

	public override DamageManager.DamageType DamageType { get; set; } = DamageManager.DamageType.Control;

	public override string GetTextData()
	{
		return "power: " + Range + ", ammos: " + Ammo + ", cooldown: " + (Cooldown).ToString("F1") + "s";
	}

	public override void _Ready()
	{
		_endLifeTimer = GetNode<Timer>("LifeTimer") ?? throw new System.Exception("End Life Timer not found");
		_activationTimer = GetNode<Timer>("ActivationTimer") ?? throw new System.Exception("Activation Timer not found");
		_weaponManager = GetNode<WeaponManager>("/root/Level/WeaponManager") ?? throw new System.Exception("Weapon Manager not found");
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new System.ArgumentNullException("Error animated sprite not found");
		_levelManager = GetNode<LevelManager>("/root/Level") ?? throw new System.ArgumentNullException("Error LevelManager not found");

		// The timer only reads LifeTime here, so later changes to LifeTime do not alter a timer
		// already set up.
		_endLifeTimer.WaitTime = LifeTime;
	}

	public override void _Process(double delta)
	{
		lastTick += delta;

		// The pulse runs off accumulated frame time rather than the ActivationTimer. Resetting to
		// zero drops any overshoot past the interval.
		if (lastTick > shineInterval)
		{
			_animatedSprite.Play("shine");
			lastTick = 0;

			AttracMob();
		}
	}

	public void MultiplyLifeTime(int factor)
	{
		LifeTime *= factor;
	}

	public float GetLifeTime()
	{
		return LifeTime;
	}

	public void MultiplyRange(int factor)
	{
		Range *= factor;
	}

	public int GetRange()
	{
		return Range;
	}

	public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
	{
		string name = string.IsNullOrEmpty(weaponName) ? "Magnet" : weaponName;
		string desc = string.IsNullOrEmpty(description) ? "Attract all vermine crossing its parfum" : description;
		int frame = previewSpriteFrame == 0 ? 11 : previewSpriteFrame;

		base.Init(quality, level, name, desc, frame);

		UpdateCooldown();
		UpdateAmmo();
		UpdatePower();
		UpdateLifetime();
	}

	public override void LevelUp()
	{
		base.LevelUp();
		UpdateCooldown();
		UpdateLifetime();
	}

	public override void QualityUp()
	{
		base.QualityUp();
		UpdateAmmo();
		UpdatePower();
	}

	/// <summary>
	/// Subfunctions for each stat to be updated.
	/// Will be call during Init() for base initialization, LevelUp() and QualityUp() for stats update
	/// </summary>
	private void UpdateCooldown()
	{
		float offset = Mathf.Log(Level);
		float newCooldown = BaseCooldown - offset;
		// The cooldown is truncated to an int. At level 3, 5 - ln 3 ≈ 3.90 is stored as 3.
		SetStat(VSConstManager.WeaponStat.Cooldown, (int)newCooldown);
	}

	private void UpdateLifetime()
	{
		// Lifetime grows with the log of Level. Level 1 adds nothing and level 10 adds about 2.3
		// seconds.
		LifeTime = BaseLifeTime + Mathf.Log(Level);
		SetStat(VSConstManager.WeaponStat.LifeTime, (int)LifeTime);
	}

	private void UpdateAmmo()
	{
		Ammo = 1 + Quality;
		SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
	}

	private void UpdatePower()
	{
		// Range is added to, not recomputed from a base, so each call raises it again by the full
		// Quality, and MultiplyRange results carry over.
		Range += Quality;
		SetStat(VSConstManager.WeaponStat.Speed, Range);
	}


	/// <summary>
	/// Vermin are collected first and lured afterwards, so SetFlare never runs while the per-tile
	/// lists are still being read.
	/// </summary>
	private void AttracMob()
	{
		Vector2I origin = GameManager.Instance.WorldToMap(Position);

		List<Vector2I> tilesInRadius = GetTilesInRadius(origin, Range);

		List<Vermine> vermines = new List<Vermine>();

		// The loop adds vermin per tile and never checks for duplicates, so a vermin listed on two
		// tiles in range is lured twice.
		foreach (Vector2I pos in tilesInRadius)
		{
			// Get mobs on tile
			List<IHitable> hittanble = _levelManager.GetIHitable(pos);

			foreach (IHitable unit in hittanble)
			{
				if (unit is Vermine vermine)
				{
					vermines.Add(vermine);
				}
			}
		}

		foreach (Vermine vermine in vermines)
		{
			// The duration is recalculated for each vermin. At Quality 2 with the default base,
			// each one is lured for 15 + 2*5 = 25.
			vermine.SetFlare(Position, CalculateDuration());
		}

	}

	/// <summary>
	/// The square spans (2r+1)² offsets and keeps only those inside the circle. Radius 0 yields
	/// just the origin.
	/// </summary>
	private List<Vector2I> GetTilesInRadius(Vector2I origin, int radius)
	{
		List<Vector2I> tiles = new List<Vector2I>();

		// Define bound of search radius
		for (int offsetX = -radius; offsetX <= radius; offsetX++)
		{
			for (int offsetY = -radius; offsetY <= radius; offsetY++)
			{
				// Check if position is radius
				if (IsInRadius(0, 0, radius, offsetX, offsetY))
				{
					tiles.Add(new Vector2I(offsetX, offsetY) + origin);
				}
			}
		}

		return tiles;
	}

	/// <summary>
	/// Check if a position px py is in the radius of a point x y
	/// Formula : (px - x)² + (py - y)² <= r²
	/// </summary>
	/// <param name="x">center of the circle x</param>
	/// <param name="y">center of the circle y</param>
	/// <param name="r">radius of the circle</param>
	/// <param name="px">position x to check if in circle</param>
	/// <param name="py">position y to check if in circle</param>
	private bool IsInRadius(int x, int y, int r, int px, int py)
	{
		int x0 = x - px;
		int y0 = y - py;
		// Squared distances avoid a square root. Radius 15 gives a limit of 225, so offset (9,12)
		// at 81+144=225 is inside and (11,11) at 242 is outside.
		return x0 * x0 + y0 * y0 <= r * r;

	}

	private float CalculateDuration()
	{
		return BaseDuration + Quality * 5;
	}

	/// <summary>
	/// Signal function
	/// </summary>
	private void OnEndLifeTimerTimeout()
	{
		Destroy();
	}
}
