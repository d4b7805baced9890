/*
 * Controls one creature. It moves through a motion component, takes typed damage reduced by
 * per-type resistances, can be made sick or sterilized, and dies by emitting MobDied. When the
 * node is ready, Init gathers the child nodes, snaps the creature to a tile, raises the global
 * alive count and builds this creature's own sprite frames from SpriteFile and SpriteLine. Each
 * frame, _Proceed turns zero health into a single Die call and applies sickness damage once per
 * second. The _isSick and _isSterilized flags are shared state that UpdateShader reads to pick the
 * sprite's shader.
 */
using Godot;
using VerminSlayer2.service;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Vermine : Node2D, IHitable
{
	/// <summary>
	/// Init copies this value into the motion component, so a value set before Init is the one that
	/// takes effect.
	/// </summary>
	public float Speed { get; set; } = 1f;
	public int HpMax { get; set; } = 200;
	/// <summary>
	/// Resistances act as percentages. GetHit multiplies damage by (100 - resistance) / 100, so 50
	/// halves a hit. ResControl is also the chance to ignore a flare.
	/// </summary>
	public int ResBurning { get; set; } = 50;
	public int ResLighting { get; set; } = 50;
	public int ResDefencive { get; set; } = 50;
	public int ResControl { get; set; } = 50;
	public int ResExplosive { get; set; } = 50;
	public int ResSlashing { get; set; } = 50;
	public int ResToxic { get; set; } = 50;
	public float Toxicity { get; set; } = 0.5f;
	/// <summary>
	/// Air creatures ignore Neutral damage entirely in GetHit.
	/// </summary>
	[Export] public bool IsAir { get; set; } = false;
	public string VermineName { get; set; }
	public string SpriteFile { get; set; } = "vermine_asset.png";
	public int SpriteLine { get; set; } = 0;
	[Export] public int DamagesToBlocks { get; set; } = 20;
	public int Id { get; set; }

	/// <summary>
	/// Die emits this with the dying creature, and ConnectSignals routes it to both the mob manager
	/// and the level manager.
	/// </summary>
	[Signal]
	public delegate void MobDiedEventHandler(Vermine vermine);

	/// <summary>
	/// Die sets this flag. Once it is set, GetHit and _Proceed return at once, so the creature dies
	/// only once.
	/// </summary>
	private bool _isDead = false;
	private List<string> _availableDirections = new List<string>();
	public int Diamonds { get; set; } = 0;
	public int Coins { get; set; } = 0;

	private readonly Dictionary<string, Vector2> _directions = new Dictionary<string, Vector2>
	{
		{ "right", Vector2.Right },
		{ "left", Vector2.Left },
		{ "up", Vector2.Up },
		{ "down", Vector2.Down }
	};

	private const float DifficultyIncreaseRatio = 0.1f;
	private string _currentDirection;
	private Timer _sicknessTimer;
	private Timer _reproduceTimer;
	private Timer _larvaTimer;
	private Timer _flareTimer;
	private AnimatedSprite2D _shadowSprite;
	private AnimatedSprite2D _animatedSpriteAdult;
	private CollisionShape2D _collisionShape2D;
	private ProgressBar _healthBar;
	private HealthBarComponent _healthBarComponent;
	private Shader _desaturatedShader;
	private ShaderMaterial _shaderMaterial;
	private MotionComponent _motionComponent;
	private Control _hitComponentContainer;
	private Shader _blinkingShader;
	private Shader _sickDesaturatedShader;
	private int _armor;
	private int _poisonResistance;
	private float _speed;
	private int _health;
	private AnimatedSprite2D _animatedSprite;
	private bool _isSick = false;
	private int _sicknessDamages = 0;
	private float _previousSicknessDamage = 0f;
	private AudioStreamPlayer _crunchAudioPlayer;
	private AudioStreamPlayer _matingAudioPlayer;
	private AnimationPlayer _animationPlayer;
	private bool _isSterilized = false;
	private ReproduceComponent _reproduceComponent;
	/// <summary>
	/// Applied to the health bar only in _Ready, so SetHealthBarHeight must be called before the
	/// node enters the tree.
	/// </summary>
	private float _healthBarHeight = 109f;

	public override void _Ready()
	{
		Init();

		_healthBarComponent.SetHeigh(_healthBarHeight);
	}

	/// <summary>
	/// Reads HpMax, SpriteFile, SpriteLine and Speed, so these must be set before the node is
	/// ready. Each call also adds one to GameManager.MobAlive.
	/// </summary>
	public void Init(int level = 1)
	{
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new NullReferenceException("AnimatedSpriteAdult introuvable");
		_shadowSprite = GetNode<AnimatedSprite2D>("ShadowAnimatedSprite2D") ?? throw new NullReferenceException("ShadowAnimatedSprite2D introuvable");
		_collisionShape2D = GetNode<CollisionShape2D>("Area2D/CollisionShape2D") ?? throw new NullReferenceException("CollisionShape2D introuvable");
		_healthBar = GetNode<ProgressBar>("HealthBarComponent/Panel/HealthBar") ?? throw new NullReferenceException("HealthBar/LifeBar introuvable");
		_healthBarComponent = GetNode<HealthBarComponent>("HealthBarComponent") ?? throw new NullReferenceException("HealthBar introuvable");
		_desaturatedShader = GD.Load<Shader>("res://shader/desaturated.gdshader") ?? throw new NullReferenceException("desaturated.gdshader est introuvable");
		_blinkingShader = GD.Load<Shader>("res://shader/sickness.gdshader") ?? throw new NullReferenceException("blinking.gdshader est introuvable");
		_sicknessTimer = GetNode<Timer>("SicknessTimer") ?? throw new NullReferenceException("SicknessTimer introuvable");
		_flareTimer = GetNode<Timer>("FlareTimer") ?? throw new NullReferenceException("FlareTimer introuvable");
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new NullReferenceException("Error animation player should not be null");
		_health = HpMax;
		_motionComponent = GetNode<MotionComponent>("MotionComponent") ?? throw new NullReferenceException("MotionComponent introuvable");
		_hitComponentContainer = GetNode<Control>("HitComponentContainer") ?? throw new NullReferenceException("HitComponentContainer introuvable");
		_reproduceComponent = GetNodeOrNull<ReproduceComponent>("ReproduceComponent");

		// Snaps the spawn position to the centre of its tile.
		Position = GameManager.CenterOnTile(Position);

		GameManager.MobAlive += 1;
		UpdateLifebar();
		// Each creature gets its own material, and UpdateShader only swaps the shader inside it.
		_shaderMaterial = new ShaderMaterial();
		SetEnemyType(VermineName);
		_motionComponent.Speed = Speed;
	}

	public override void _Process(double delta)
	{
		_Proceed((float)delta);
	}

	public int GetHealth()
	{
		return _health;
	}

	/// <summary>
	/// Throws unless the parent is a MobManager and the grandparent is a LevelManager. Call it only
	/// after the creature has been placed under both.
	/// </summary>
	public void ConnectSignals()
	{
		if (GetParent() is MobManager mobManager)
		{
			Error error = Connect(SignalName.MobDied, Callable.From<Vermine>(mobManager.OnMobDied));

			if (error != Error.Ok)
			{
				throw new ArgumentException("Error connecting signal:" + error);
			}
		}
		else
		{
			throw new Exception("MobManager is not a parent of Vermine");
		}

		if (GetParent()?.GetParent() is LevelManager levelManager)
		{
			Error error = Connect(SignalName.MobDied, Callable.From<Vermine>(levelManager.OnMobDied));

			if (error != Error.Ok)
			{
				throw new ArgumentException("Error connecting signal:" + error);
			}
		}
		else
		{
			throw new Exception("LevelManager is not parent/parent of vermine can't connect mobdied signal");
		}
	}

	public void UpdateLifebar()
	{
		// For example, 150 health out of 200 gives a ratio of 0.75 for the bar.
		var ratio = (float)_health / HpMax;

		_healthBar.Update(ratio);
	}
	public void Redirect(string newDirection)
	{
		_currentDirection = newDirection;
	}

	public void SetEnemyType(string type)
	{
		// The shadow uses the matching "_shadow" sheet and is forced to row 0, whatever SpriteLine
		// is.
		string shadowFile = GetShadowFileName(SpriteFile);
		_shadowSprite.SpriteFrames = GetShiftAnimationFrames(_shadowSprite, 256, shadowFile, 0);
		_animatedSprite.SpriteFrames = GetShiftAnimationFrames(_animatedSprite, 256, SpriteFile);
		_animatedSprite.Play("walk_left");
		_shadowSprite.Play("walk");
	}
	/// <summary>
	/// "vermine_asset.png" becomes "vermine_asset_shadow.png". A name without a dot, or whose only
	/// dot is first, gets "_shadow" appended at the end. Null or empty is returned unchanged.
	/// </summary>
	private string GetShadowFileName(string spriteFileName)
	{
		if (string.IsNullOrEmpty(spriteFileName)) return spriteFileName;

		int lastDotIndex = spriteFileName.LastIndexOf('.');
		if (lastDotIndex > 0)
		{
			string name = spriteFileName.Substring(0, lastDotIndex);
			string extension = spriteFileName.Substring(lastDotIndex);
			return $"{name}_shadow{extension}";
		}

		return spriteFileName + "_shadow";
	}

	/// <summary>
	/// Copies the frames, points each atlas frame at the loaded sheet and moves its region to row
	/// overrideSpriteLine or SpriteLine. For example, SpriteLine 2 with shiftY 256 puts every
	/// region at Y 512 while keeping its X and size. Frames that are not atlas textures are kept as
	/// they are.
	/// </summary>
	private SpriteFrames GetShiftAnimationFrames(AnimatedSprite2D animatedSprite2D, int shiftY, string spriteFileName, int? overrideSpriteLine = null)
	{
		// The scene's frames are shared by every creature of that scene, so each edits its own copy.
		var spriteFrame = (SpriteFrames)animatedSprite2D.SpriteFrames.Duplicate();
		Texture2D texture2D = null;
		// With an empty file name, the atlas frames keep their current sheet but are still shifted
		// to the new row.
		if (!string.IsNullOrEmpty(spriteFileName))
		{
			string path = $"res://assets/vermines/{spriteFileName}";
			texture2D = GD.Load<Texture2D>(path);
			if (texture2D == null)
			{
				throw new Exception($"Could not load sprite file: {path}");
			}
		}

		var actualSpriteLine = overrideSpriteLine ?? SpriteLine;
		var newY = actualSpriteLine * shiftY;

		var animations = spriteFrame.GetAnimationNames();
		foreach (var animation in animations)
		{
			int frameCount = spriteFrame.GetFrameCount(animation);
			for (int i = 0; i < frameCount; i++)
			{
				// Each frame texture is copied too, because changing Atlas or Region on a shared
				// frame would also change it for other creatures.
				var frameTexture = (Texture2D)spriteFrame.GetFrameTexture(animation, i).Duplicate(false);

				if (frameTexture is AtlasTexture atlas)
				{
					if (texture2D != null)
					{
						atlas.Atlas = texture2D;
					}
					var region = atlas.Region;
					atlas.Region = new Rect2(region.Position.X, newY, region.Size.X, region.Size.Y);
				}

				spriteFrame.SetFrame(animation, i, frameTexture);
			}
		}

		return spriteFrame;
	}

	public void SetNewDirection(Vector2 newDirection)
	{
		_motionComponent.SetNewDirection(newDirection);
	}

	public void GetHit(int damages, int? weaponId = null, DamageManager.DamageType damageType = DamageManager.DamageType.Neutral)
	{
		// Hits that arrive after death, and zero or negative damage, are ignored.
		if (_isDead || damages <= 0) return;

		if (IsAir && damageType == DamageManager.DamageType.Neutral)
		{
			return;
		}

		// Example: 40 Burning damage with ResBurning 50 gives 40 × 50 / 100 = 20. The cast
		// truncates, so 15 becomes 7.
		int finalDamages = 0;
		switch (damageType)
		{
			case DamageManager.DamageType.Burning:
				finalDamages = (int)(damages * (100f - ResBurning) / 100f);
				break;
			case DamageManager.DamageType.Lightning:
				finalDamages = (int)(damages * (100f - ResLighting) / 100f);
				break;
			case DamageManager.DamageType.Defensive:
				finalDamages = (int)(damages * (100f - ResDefencive) / 100f);
				break;
			case DamageManager.DamageType.Control:
				finalDamages = (int)(damages * (100f - ResControl) / 100f);
				break;
			case DamageManager.DamageType.Toxic:
				finalDamages = (int)(damages * (100f - ResToxic) / 100f);
				break;
			case DamageManager.DamageType.Explosive:
				finalDamages = (int)(damages * (100f - ResExplosive) / 100f);
				break;
			case DamageManager.DamageType.Slashing:
				finalDamages = (int)(damages * (100f - ResSlashing) / 100f);
				break;
			// Neutral damage, and any type not listed above, lands at full strength.
			default:
				finalDamages = damages;
				break;
		}

		// Stats are credited with the damage after resistance, not the raw damage.
		if (weaponId != null)
		{
			GameStatManager.Instance.AddDamages(finalDamages, (int)weaponId);
		}

		_health -= finalDamages;

		// The floating number shows the reduced damage before clamping, so it can be larger than
		// the health that was left.
		HitComponent hitComponent = GameManager.Instance.HitComponentScene.Instantiate<HitComponent>();
		_hitComponentContainer.AddChild(hitComponent);

		hitComponent.UpdateValue(finalDamages, false);

		// Clamping to 0 lets the exact zero test in _Proceed trigger Die on the next frame.
		if (_health < 0)
		{
			_health = 0;
		}

		UpdateLifebar();

		// Toxic ticks skip the hit animation, so sickness damage every second does not keep
		// replaying get_hit.
		if (damageType != DamageManager.DamageType.Toxic)
		{
			_animationPlayer.Play("get_hit");
		}
	}

	public void SetFlare(Vector2 position, float duration)
	{
		// For example, ResControl 50 gives a force of 0.5, so about half of all flares are
		// ignored. At 0 a flare always applies, and at 100 it never does.
		float force = ResControl / 100f;

		if (GD.Randf() < force)
		{
			return;
		}

		_motionComponent.SetFlare(position, duration);
	}

	public void SetSlowed(float slowedTime, float slowedForce)
	{
		_motionComponent.SetSlowed(slowedTime, slowedForce);
	}

	public void ReduceToxicity(float reduction)
	{
		Toxicity = Mathf.Max(0f, Toxicity - reduction);
	}

	/// <summary>
	/// A new sickness replaces the damage per tick and restarts the timer. The timer's timeout ends
	/// the sickness.
	/// </summary>
	public void GetSick(int sicknessDamages, float sicknessDuration)
	{
		_isSick = true;
		_sicknessDamages = sicknessDamages;
		_sicknessTimer.Start(sicknessDuration);
		UpdateShader();
	}

	/// <summary>
	/// Restores full health and makes the adult sprite the one that later animation and shader
	/// calls affect.
	/// </summary>
	public void Evolve()
	{
		_health = HpMax;
		_poisonResistance = ResToxic;
		_speed = Speed;
		_animatedSprite.Hide();
		_animatedSpriteAdult.Show();
		_animatedSprite = _animatedSpriteAdult;

		UpdateLifebar();
	}

	private void OnDeathAnimationFinished()
	{
		QueueFree();
	}

	private void OnSicknessTimerTimeout()
	{
		_isSick = false;
		// UpdateShader then sets the desaturated shader again if the creature is still sterilized.
		_animatedSprite.Material = null;
		UpdateShader();
	}

	private void OnLarvaTimerTimeout()
	{
		Evolve();
	}

	private void OnSlowedTimerTimeout()
	{
		_speed = Speed;
	}

	/// <summary>
	/// Checks health before sickness, so a creature at zero dies before any further tick is
	/// applied.
	/// </summary>
	private void _Proceed(float delta)
	{
		if (_isDead) return;

		if (_health == 0)
		{
			Die();
		}

		if (_isSick)
		{
			Sickness(delta);
		}
	}
	/// <summary>
	/// Adds up frame time and deals one Toxic hit, credited to weapon id 3, once more than a second
	/// has passed. The overshoot is dropped rather than carried over, so each tick is slightly
	/// longer than one second.
	/// </summary>
	private void Sickness(float delta)
	{
		_previousSicknessDamage += delta;
		if (_previousSicknessDamage > 1f)
		{
			GetHit(_sicknessDamages, 3, DamageManager.DamageType.Toxic);
			_previousSicknessDamage = 0f;
		}
	}

	/// <summary>
	/// The dead flag is set first, so the signal handlers and any later hits see the creature as
	/// already dead. The node itself is freed only when OnDeathAnimationFinished runs.
	/// </summary>
	public void Die()
	{
		_isDead = true;
		_healthBarComponent.Hide();
		_shadowSprite.Hide();
		_animationPlayer.Play("death");
		_animatedSprite.Stop();
		_motionComponent.Die();

		EmitSignal(SignalName.MobDied, this);
	}

	/// <summary>
	/// "right", and any value not listed, returns "left".
	/// </summary>
	public string GetOppositeDirection(string dir)
	{
		return dir switch
		{
			"up" => "down",
			"down" => "up",
			"left" => "right",
			_ => "left"
		};
	}

	/// <summary>
	/// This class keeps no timer for the flag. The flag stays set until ClearSterilized is called,
	/// even though the reproduce component receives the duration.
	/// </summary>
	public void SetSterilized(float sterilizedTime = 20f)
	{
		_isSterilized = true;
		_reproduceComponent?.SetSterilized(sterilizedTime);
		UpdateShader();
	}

	public void ClearSterilized()
	{
		_isSterilized = false;
		UpdateShader();
	}

	public bool IsSterilized()
	{
		return _isSterilized;
	}

	/// <summary>
	/// Only one shader can be active, so the cases are checked in priority order: sick and
	/// sterilized, then sick, then sterilized, and otherwise no material.
	/// </summary>
	public void UpdateShader()
	{
		if (_isSick && _isSterilized)
		{
			_shaderMaterial.Shader = _sickDesaturatedShader;
			_animatedSprite.Material = _shaderMaterial;
		}
		else if (_isSick)
		{
			_shaderMaterial.Shader = _blinkingShader;
			_animatedSprite.Material = _shaderMaterial;
		}
		else if (_isSterilized)
		{
			_shaderMaterial.Shader = _desaturatedShader;
			_animatedSprite.Material = _shaderMaterial;
		}
		else
		{
			_animatedSprite.Material = null;
		}
	}

	/// <summary>
	/// Takes effect only if called before _Ready, which is where the height is passed to the health
	/// bar.
	/// </summary>
	internal void SetHealthBarHeight(float healthBarHeight)
	{
		_healthBarHeight = healthBarHeight;
	}

	internal int GetHp()
	{
		return _health;
	}
}
