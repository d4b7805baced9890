/*
 * A placeable mine that checks its own map cell once more than 0.2 s of frame time has built up,
 * and from then on every frame. When it finds targets there it damages all of them once, hides its
 * body and plays an explosion, then frees itself when that animation ends. Init, LevelUp and
 * QualityUp recompute cooldown, damage range and ammo from Level and Quality and publish them
 * through SetStat.
 */
using Godot;
using System;
using System.Collections.Generic;
using static VerminSlayer2.service.DamageManager;

public partial class LandMine : WeaponBase, IDamageable
{
	[Export(PropertyHint.Range, "10,500")]
	public int BaseDamages { get; set; } = 100;

	[Export(PropertyHint.Range, "0.5,20.0")]
	private float _cooldownStandard = 10;

	public override DamageType DamageType { get; set; } = DamageType.Explosive;

	private AnimatedSprite2D _animatedSprite;
	private AnimatedSprite2D _explosionSprite;
	private LevelManager _levelManager;
	private Timer _lifeTimer;

	private int _defaultAmmo = 1;
	private float _tick = 0.2f;
	private float _previousTick = 0;
	private bool _hasHit = false;

	public override string GetTextData()
	{
		return $"damages: {MinDamage}-{MaxDamage}, ammos: {Ammo}, cooldown: {Cooldown:F1}s";
	}

	public void MultiplyDamages(int factor)
	{
		MinDamage *= factor;
		MaxDamage *= factor;
	}

	public override void _Ready()
	{
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D")
				?? throw new ArgumentNullException("Error: AnimatedSprite not found");
		_explosionSprite = GetNode<AnimatedSprite2D>("ExplosionSprite")
				?? throw new ArgumentNullException("Error: ExplosionSprite not found");
		_levelManager = GetNode<LevelManager>("/root/Level")
				?? throw new ArgumentNullException("Error: LevelManager not found");
		_lifeTimer = GetNode<Timer>("Timer")
				?? throw new ArgumentNullException("Error: Timer not found");
	}

	public override void _Process(double delta)
	{
		_previousTick += (float)delta;

		// _previousTick is never reset, so once past the threshold this runs on every frame.
		if (_previousTick > _tick)
		{
			HitNearMobs();
		}
	}

	public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
	{
		var name = string.IsNullOrEmpty(weaponName) ? "Land Mine" : weaponName;
		var desc = string.IsNullOrEmpty(description) ? "Inflicts damages to the first enemy walking on it" : description;
		// A frame of 0 counts as unset and falls back to frame 4.
		var preview = previewSpriteFrame == 0 ? 4 : previewSpriteFrame;

		base.Init(quality, level, name, desc, preview);
		UpdateCooldown();
		UpdateDamages();
		UpdateAmmo();
	}

	public override void LevelUp()
	{
		base.LevelUp();
		UpdateCooldown();
	}

	public override void QualityUp()
	{
		base.QualityUp();
		UpdateAmmo();
		UpdateDamages();
	}

	private void UpdateCooldown()
	{
		// Mathf.Log is the natural log, and the cast truncates: Level 1 gives 10, Level 3 gives 10
		// - 1.10 = 8.90, stored as 8.
		float cooldownValue = _cooldownStandard - Mathf.Log(Level);
		SetStat(VSConstManager.WeaponStat.Cooldown, (int)cooldownValue);
	}

	private void OnLifeTimerTimeout()
	{
		Destroy();
	}

	void UpdateDamages()
	{
		// Integer maths: Quality 2 gives 300, so Min 250, Max 350, stat 300.
		var baseDamages = BaseDamages + BaseDamages * Quality;

		MinDamage = baseDamages - baseDamages / 6;
		MaxDamage = baseDamages + baseDamages / 6;
		SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
	}

	private void UpdateAmmo()
	{
		// Quality 0 gives 1 ammo, Quality 2 gives 3.
		Ammo = _defaultAmmo * (Quality + 1);
		SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
	}

	private void HitNearMobs()
	{
		// Stops the mine exploding again on later frames while the explosion plays.
		if (_hasHit)
			return;

		var enemyCell = GameManager.Instance.WorldToMap(Position);
		var targets = _levelManager.GetIHitable(enemyCell);

		// An empty cell leaves the mine armed for the next frame.
		if (targets.Count == 0)
		{
			return;
		}

		HitMobs(targets);
		_animatedSprite.Hide();
		_explosionSprite.Show();
		_explosionSprite.Play("explode");
		_hasHit = true;
	}

	private void HitMobs(List<IHitable> targets)
	{
		foreach (var target in targets)
		{
			// Each target rolls its own damage within the inclusive range.
			int hitDamage = GD.RandRange(MinDamage, MaxDamage);
			target.GetHit(hitDamage, Id, DamageType.Explosive);
		}
	}

	private void OnExplosionSpriteAnimationFinished()
	{
		QueueFree();
	}
}
