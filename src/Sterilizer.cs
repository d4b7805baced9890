/*
 * Acts as a single-use toxic weapon that sterilizes vermin sharing its map cell. Init and the
 * level and quality upgrades recompute cooldown, duration and ammo from the exported bases and
 * publish them as stats. _Process then polls the level manager for hitables at the weapon's cell.
 * On the first non-empty result it marks each Vermine sterilized, lowers its toxicity and frees
 * the node.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

public partial class Sterilizer : WeaponBase
{
    [Export(PropertyHint.Range, "0.5,20.0")]
    public float BaseCooldown = 10f;
    [Export(PropertyHint.Range, "1,50")]
    public int BaseAmmo = 1;

    private const float DEFAULT_DURATION = 10f;
    private const float TOXICITY_REDUCTION = 0.25f;

    private float _tick = 0.2f;
    private float _previousTick = 0.0f;
    private float _duration = 10.0f;
    private LevelManager _levelManager;

    public override DamageManager.DamageType DamageType { get; set; } = DamageManager.DamageType.Toxic;

    public override String GetTextData()
    {
        return $"duration: {_duration:F1}s, ammos: {Ammo}, cooldown: {Cooldown:F1}s";
    }

    public override void _Ready()
    {
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new ArgumentNullException("Error: LevelManager not found");
    }

    public override void _Process(double delta)
    {
        // The accumulator is never reset, so after the first 0.2 seconds the check runs on every
        // frame until targets appear.
        _previousTick += (float)delta;
        if (_previousTick > _tick)
        {
            SterilizeNearVermines();
        }
    }

    public override void Init(int quality, int level, String weaponName = "", String description = "", int previewSpriteFrame = 0)
    {
        var name = string.IsNullOrEmpty(weaponName) ? "Sterilize" : weaponName;
        var desc = string.IsNullOrEmpty(description) ? "Enemies can't reproduce for a while" : description;
        // A preview frame of 0 counts as unset and becomes 7.
        var frame = previewSpriteFrame == 0 ? 7 : previewSpriteFrame;

        base.Init(quality, level, name, desc, frame);
        
        UpdateCooldown();
        UpdateDuration();
        UpdateAmmo();
    }

    public override void LevelUp()
    {
        base.LevelUp();
        UpdateCooldown();
        UpdateDuration();
    }

    public override void QualityUp()
    {
        base.QualityUp();
        UpdateAmmo();
    }

    private void UpdateCooldown()
    {
        // Cooldown shrinks with the natural log of the level: level 10 gives 10 − 2.30 = 7.70,
        // stored as 7 after truncation.
        float cooldown = BaseCooldown - Mathf.Log(Level);
        SetStat(VSConstManager.WeaponStat.Cooldown, (int)cooldown);
    }

    private void UpdateDuration()
    {
        // Level 5 gives 11.61 seconds; the stat is truncated to 11, but vermin receive the full
        // value and GetTextData shows it.
        _duration = DEFAULT_DURATION + Mathf.Log(Level);
        SetStat(VSConstManager.WeaponStat.Duration, (int)_duration);
    }

    private void UpdateAmmo()
    {
        // Quality 2 with one base ammo gives 3.
        Ammo = BaseAmmo * (Quality + 1);
        SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
    }

    private void SterilizeNearVermines()
    {
        Vector2I position = GameManager.Instance.WorldToMap(this.Position);
        var targets = _levelManager.GetIHitable(position);
        
        // Returning here keeps the weapon alive for the next poll.
        if (targets.Count == 0) return;
        
        SterilizeMobs(targets);
    }

    private void SterilizeMobs(List<IHitable> targets)
    {
        foreach (var target in targets)
        {
            if (target is Vermine vermine)
            {
                vermine.SetSterilized(_duration);
                vermine.ReduceToxicity(TOXICITY_REDUCTION);
            }
        }
        // The node is freed once any hitable was found, even if none of them was a Vermine.
        QueueFree();
    }
}
