/*
 * A timed area weapon that, while active, strikes every hitable object in its own map cell about
 * every half second and plays a hit sound. Init and the level and quality hooks recompute
 * cooldown, ammo, lifetime and damage range, and publish each through SetStat. _Ready starts the
 * run animation and calls Active, which arms the life timer with the current lifetime. Between
 * strikes the sprite sometimes switches to a stop animation.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class Blade : WeaponBase
{
    /// <summary>
    /// Seconds between area strikes in _Process.
    /// </summary>
    private const float HitCooldown = 0.5f;
    /// <summary>
    /// Probability, per animation check, of playing the stop animation instead of run.
    /// </summary>
    private const float AnimationSwitchChance = 0.05f;
    private const float AnimationSwitchInterval = 1f;

    /// <summary>
    /// Seconds gathered since the last strike tick; it goes back to zero once it reaches
    /// HitCooldown.
    /// </summary>
    private float _previousHit = 0f;
    private bool _isActive = false;
    private AnimatedSprite2D _sprite;
    private Timer _lifeTimer;
    /// <summary>
    /// Default lifetime; UpdateSpawnTime replaces it with a value based on Level.
    /// </summary>
    private float _spawnTime = 10f; // Duration in seconds
    private float _animationTimer = 0f;
    private Random _random = new Random();

    [Export(PropertyHint.Range, "1,100")]
    public int BaseDamage = 30;

    public override VerminSlayer2.service.DamageManager.DamageType DamageType { get; set; } = VerminSlayer2.service.DamageManager.DamageType.Slashing;

    [Export]
    public AudioStreamPlayer HitSound;

    public override string GetTextData()
    {
        return $"ammos: {Ammo}, life time: {_spawnTime}, damages per seconds: {MinDamage}-{MaxDamage}, cooldown: {Cooldown:F1}s";
    }

    public override void _Ready()
    {
        _sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error no sprite found");
        _lifeTimer = GetNode<Timer>("Timer") ?? throw new ArgumentNullException("Error no Timer found");
        _sprite.Play("run");
        Active();
    }

    public void Active()
    {
        _isActive = true;
        // WaitTime is set before Start, so the timer runs for whatever lifetime is stored when
        // this is called.
        _lifeTimer.WaitTime = _spawnTime;
        _lifeTimer.Start();
    }

    public override void _Process(double delta)
    {
        if (_previousHit < HitCooldown)
        {
            _previousHit += (float)delta;
        }
        else
        {
            _previousHit = 0f; // Reset timer

            // Targets come from the LevelManager for the map cell that holds this node's position.
            if (_isActive)
            {
                LevelManager levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("Error LevelManager not found");
                Vector2I cellCoord = GameManager.Instance.WorldToMap(this.Position);

                List<IHitable> targetables = levelManager.GetIHitable(cellCoord);
                if (targetables.Count == 0)
                {
                    // Returning here also skips the animation check below for this frame.
                    return; // No targets nearby
                }

                HitEnemiesNearby(targetables);
            }

            // Only the current frame's delta is added, and only on strike ticks that reach this
            // line, so filling the one-second interval takes many ticks.
            _animationTimer += (float)delta;
            if (_animationTimer >= AnimationSwitchInterval)
            {
                _animationTimer = 0f; // Reset timer
                if (_random.NextDouble() < AnimationSwitchChance)
                {
                    _sprite.Play("stop");
                }
                else
                {
                    _sprite.Play("run");
                }
            }
        }
    }

    private void HitEnemiesNearby(List<IHitable> targets)
    {
        foreach (IHitable target in targets)
        {
            Hit(target);
        }

        // The sound plays once per strike, not once per target, and only when HitSound is
        // assigned.
        if (targets.Count > 0 && HitSound != null)
        {
            HitSound.Play(0f);
        }
    }

    public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
    {
        // An empty name or description, or a frame of 0, falls back to the Blade defaults.
        string name = string.IsNullOrEmpty(weaponName) ? "Blade" : weaponName;
        string desc = string.IsNullOrEmpty(description) ? "This weapon inflicts big damages to any vermine crossing its way" : description;
        int frame = previewSpriteFrame == 0 ? 2 : previewSpriteFrame;

        base.Init(quality, level, name, desc, frame);
        // The update helpers read Level and Quality, so they run after base.Init.
        UpdateCooldown();
        UpdateAmmo();
        UpdateSpawnTime();
        UpdateDamages();
    }

    private void UpdateCooldown()
    {
        // At Level 3 the cooldown is 20 - 3 = 17.
        float newCooldown = 20f - Level;
        SetStat(VSConstManager.WeaponStat.Cooldown, (int)newCooldown);
    }

    private void UpdateAmmo()
    {
        Ammo = 1 + Quality;
        SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
    }

    private void UpdateSpawnTime()
    {
        // At Level 3 the lifetime is 10 + 1.5 = 11.5 seconds, and the int cast stores the stat as
        // 11.
        _spawnTime = 10f + Level * 0.5f;
        SetStat(VSConstManager.WeaponStat.LifeTime, (int)_spawnTime);
    }

    public override void LevelUp()
    {
        // Level only changes cooldown and lifetime. Ammo and damage depend on Quality and are
        // updated in QualityUp.
        base.LevelUp();
        UpdateCooldown();
        UpdateSpawnTime();
    }

    private void UpdateDamages()
    {
        // With BaseDamage 30 and Quality 1, baseAmount is 60, so MinDamage is 60 - 15 = 45,
        // MaxDamage is 75, and the published stat is their average, 60.
        int baseAmount = BaseDamage + (BaseDamage * Quality);
        MinDamage = baseAmount - (baseAmount / 4);
        MaxDamage = baseAmount + (baseAmount / 4);
        SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
    }

    public override void QualityUp()
    {
        base.QualityUp();
        UpdateAmmo();
        UpdateDamages();
    }

    private void OnLifeTimerTimeout()
    {
        Destroy();
    }
}
