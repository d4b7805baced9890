/*
 * A Godot weapon node that counts down from _timeUp each frame and explodes once, when the timer
 * passes zero or when GetHit is called first. Exploding hides the sprite, adds a BombeBlast
 * instance under the blast container, rolls damage between MinDamage and MaxDamage, and plays a
 * sound. Init, LevelUp and QualityUp recompute cooldown, damage, ammo and range from Level and
 * Quality and record them with SetStat. _Ready must run before any explosion, because it loads the
 * blast scene and the child nodes.
 */
using System;
using Godot;
using static VerminSlayer2.service.DamageManager;

public partial class Bombe : WeaponBase, IRangeable, IDamageable, IAerialDropable
{
	[Export(PropertyHint.Range, "0.5,10.0")] private float _timeUp = 3.5f;

	// taux de tir en seconde
	[Export(PropertyHint.Range, "0.5,20.0")] private float _cooldownStandard = 10;
	private const float MaxUTime = 30;
	private const float MinUTime = 20;

	public int BaseDamages { get; set; } = 50;
	private float _timeLeft;
	private bool _hasExploded = false;

	private PackedScene _bombeBlastScene;
	private Node _bombeBlastContainer;

	private AnimatedSprite2D _sprite;
	private AudioStreamPlayer _audioPlayer;

	public override DamageType DamageType { get; set; } = DamageType.Explosive;
	public int Range { get; set; }

	public override string GetTextData()
	{
		return $"damages: {MinDamage}-{MaxDamage}, ammos: {Ammo}, cooldown {Cooldown:F1}s";
	}

	public void MultiplyDamages(int factor)
	{
		MinDamage *= factor;
		MaxDamage *= factor;
	}

	public override void _Ready()
	{
		_timeLeft = _timeUp;

		_bombeBlastScene = GameManager.Instance.GetPreloadedScene("res://entity/weapons/BombeBlast.tscn") ??
		                   throw new ArgumentNullException("Error: BombeBlast scene not found");
		_bombeBlastContainer = GetNode<Node>("BombeBlastContainer");
		_sprite = GetNode<AnimatedSprite2D>("AnimatedSprite");
		_sprite.Play();
		_audioPlayer = GetNode<AudioStreamPlayer>("AudioStreamPlayer");
	}

	public override void Init(int quality, int level, string weaponName = "", string description = "",
		int previewSpriteFrame = 0)
	{
		var lName = string.IsNullOrEmpty(weaponName) ? "Bombe" : weaponName;
		var lDescription = string.IsNullOrEmpty(description) ? "Inflicts heavy damage to all enemies in the area" : description;
		base.Init(quality, level, lName, lDescription, previewSpriteFrame);

		UpdateCooldown();
		UpdateDamages();
		UpdateAmmo();
		UpdatePower();
	}

	public void MultiplyRange(int factor)
	{
		Range *= factor;
	}

	public int GetRange()
	{
		return Range;
	}

	public override void LevelUp()
	{
		base.LevelUp();

		UpdateCooldown();
		UpdateDamages();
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
		// Mathf.Log is the natural log, and the int cast truncates, so Level 1 gives a cooldown of
		// 10 and Level 3 gives 10 - 1.10 = 8.9, stored as 8.
		var newCooldown = _cooldownStandard - Mathf.Log(Level);
		SetStat(VSConstManager.WeaponStat.Cooldown, (int)newCooldown);
	}

	private void UpdateDamages()
	{
		// Integer arithmetic gives a ±20% spread: Quality 1 gives 100, so Min is 80 and Max is
		// 120, and the recorded stat is 100.
		var damages = BaseDamages + BaseDamages * Quality;
		MinDamage = damages - damages / 5;
		MaxDamage = damages + damages / 5;
		SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
	}

	private void UpdateAmmo()
	{
		// Quality 2 gives 5 ammo.
		Ammo = 3 + Quality;
		SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
	}

	private void UpdatePower()
	{
		// Quality 2 gives a range of 4.
		Range = Quality + 2;
		SetStat(VSConstManager.WeaponStat.Range, Range);
	}

	public override void _Process(double delta)
	{
		_timeLeft -= (float)delta;
		// The timer keeps falling after the explosion, so the flag stops Explode from running
		// again on later frames.
		if (_timeLeft < 0 && !_hasExploded)
		{
			Explode();
			_hasExploded = true;
		}
	}

	private float ToUTime(float totalTime, float timeLeft)
	{
		var intercept = MaxUTime;
		var slope = -intercept / totalTime;
		var uTime = slope * timeLeft + intercept;
		return uTime + MinUTime;
	}

	private void Explode()
	{
		_sprite.Hide();
		var blast = _bombeBlastScene.Instantiate<BombeBlast>();
		_bombeBlastContainer.AddChild(blast);

		// The integer overload of GD.RandRange includes both ends.
		var damage = GD.RandRange(MinDamage, MaxDamage);
		blast.Init(Vector2.Zero, Range, damage);
		AudioService.Instance.PlayVfx("res://assets/audio/bombe_explosion.ogg");
	}

	public void GetHit()
	{
		// A hit before the timer runs out detonates early, and the flag is set before Explode so
		// the timer path cannot fire a second blast.
		if (_hasExploded) return;
		_hasExploded = true;
		Explode();
	}
}
