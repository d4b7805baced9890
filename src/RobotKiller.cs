/*
 * A weapon node that moves through a child MotionComponent and slashes any passing area whose
 * parent implements IHitable, playing an animation and a saw sound. It calls Destroy when its
 * LifeTimer fires. Init fills in display defaults, then derives cooldown, ammo, damage and
 * lifetime stats from Level and Quality. LevelUp refreshes cooldown and lifetime, while QualityUp
 * refreshes ammo and damage.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

public partial class RobotKiller : WeaponBase, ISpeedable, IDamageable, ILifeTimeable
{
	[Export(PropertyHint.Range, "0,150")]
	public int DamagesToBlocks	{ get; set; } = 20;

	[Export(PropertyHint.Range, "0,500")]
	public int BaseDamages { get; set; } = 65;

	[Export(PropertyHint.Range, "1,50")]
	public int DefaultAmmo { get; set; } = 1;

	[Export(PropertyHint.Range, "0.5,60.0")]
	public float LifeTime { get; set; } = 20f;

	[Export]
	public AudioStreamPlayer SawSoundStreamPlayer { get; set; }
	public float Speed
	{
		get => _speed;
		// The value is stored even before _Ready; UpdateSpeed in _Ready then pushes it to the
		// motion component.
		set
		{
			_speed = value;
			if (_motionComponent != null) _motionComponent.Speed = value;
		}
	}

	public override DamageManager.DamageType DamageType
	{
		get; set;
	} = DamageManager.DamageType.Slashing;

	private string _currentDirection;
	private List<string> _availableDirections;

	private bool _isDead = false;
	private Random _random = new Random();

	private float _lifeTime;
	private Timer _lifeTimer;

	private AnimatedSprite2D _animatedSprite;
	private MotionComponent _motionComponent;
	private AudioStreamPlayer _audioPlayer;
	private AnimationPlayer _animationPlayer;
	private float _speed;

	public override void _Ready()
	{
		// Children are found by fixed node names, so the scene must use exactly these names.
		_lifeTimer = GetNode<Timer>("LifeTimer") ?? throw new ArgumentNullException("LifeTimer not found");
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("AnimatedSprite not found");
		_motionComponent = GetNode<MotionComponent>("MotionComponent") ?? throw new ArgumentNullException("MotionComponent not found");
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new ArgumentNullException("AnimationPlayer not found");

		// The timer takes the exported LifeTime once, here, so later calls to MultiplyLifeTime
		// leave the running timer unchanged.
		_lifeTimer.WaitTime = LifeTime;
		_lifeTimer.Timeout += OnLifeTimerTimeout;
		_lifeTimer.Start();

		UpdateSpeed();
	}

	public void MultiplySpeed(int factor)
	{
		_motionComponent.MultiplySpeed(factor);
	}

	public float GetSpeed()
	{
		return _motionComponent.Speed;
	}

	public override void _Process(double delta)
	{
		if (_isDead) return;
	}

	public void MultiplyLifeTime(int factor)
	{
		LifeTime *= factor;
	}

	public float GetLifeTime()
	{
		// Returns the level-derived value from UpdateLifetime, not the exported LifeTime that
		// drives the timer.
		return _lifeTime;
	}

	public void MultiplyDamages(int factor)
	{
		// A later QualityUp runs UpdateAttack, which recomputes both bounds and drops this factor.
		MinDamage *= factor;
		MaxDamage *= factor;
	}

	private void Die()
	{
		_isDead = true;
		Destroy();
	}

	private void OnLifeTimerTimeout()
	{
		Die();
	}

	private void OnArea2DAreaEntered(Area2D area)
	{
		Node parent = area.GetParent();
		// Areas whose parent is not IHitable are ignored, with no animation or sound.
		if (parent is IHitable hitable)
		{
			_animationPlayer.Play("slash");
			Hit(hitable);
			SawSoundStreamPlayer.Play();
		}
	}


	public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
	{
		var name = string.IsNullOrEmpty(weaponName) ? "Robot Killer" : weaponName;
		var desc = string.IsNullOrEmpty(description) ? "Attack any enemy passing by" : description;
		var frame = previewSpriteFrame == 0 ? 6 : previewSpriteFrame;
		base.Init(quality, level, name, desc, frame);

		UpdateCooldown();
		UpdateAmmo();
		UpdateAttack();
		UpdateLifetime();
	}

	private void UpdateSpeed()
	{
		_motionComponent.Speed = _speed;
	}

	private void UpdateCooldown()
	{
		// Level 1 gives 10 - ln 1 = 10; Level 20 gives about 7.004, stored as 7 by the int cast.
		float cooldown = 10f - (float)Math.Log(Level);
		SetStat(VSConstManager.WeaponStat.Cooldown, (int)cooldown);
	}

	private void UpdateAmmo()
	{
		// Quality 2 gives 5 ammo.
		Ammo = 3 + Quality;
		SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
	}

	private void UpdateAttack()
	{
		// With BaseDamages 65 and Quality 1, attack is 130, so integer division gives MinDamage
		// 104, MaxDamage 156 and a shown stat of 130.
		int attack = BaseDamages + BaseDamages * Quality;
		MinDamage = attack - attack / 5;
		MaxDamage = attack + attack / 5;
		SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
	}

	private void UpdateLifetime()
	{
		// Level 1 gives 8, and Level 10 gives about 10.3, shown as 10.
		_lifeTime = 8f + (float)Math.Log(Level);
		SetStat(VSConstManager.WeaponStat.LifeTime, (int)_lifeTime);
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
		UpdateAttack();
	}

	public override string GetTextData()
	{
		return $"ammos: {Ammo}, life time: {_lifeTime}, damages: {MinDamage}-{MaxDamage}, cooldown: {Cooldown:F1}s";
	}
}
