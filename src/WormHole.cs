/*
 * Godot weapon node that teleports Vermine mobs: when a mob's area enters the hole, the mob is
 * moved to the hole stored in _exitHole, and a WormHoleAnimation is left where it stood. _Ready
 * collects child nodes, starts the lifetime timer and, when sibling holes exist, picks the target
 * hole. OnLifeTimeOut removes all holes under the same parent together. Cooldown follows Level and
 * ammo follows Quality, and both are recomputed in Init, LevelUp and QualityUp.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using VerminSlayer2.service;

public partial class WormHole : WeaponBase, ILifeTimeable
{
    /// <summary>
    /// Copied into LifeTimer only in _Ready, so MultiplyLifeTime must run before the node enters
    /// the tree to lengthen the running timer.
    /// </summary>
    public float LifeTime { get; set; } = 15f;

    [Export(PropertyHint.Range, "0.5,20.0")] public float BaseCooldown = 10f;
    [Export(PropertyHint.Range, "1,50")] public int BaseAmmo = 2;

    private bool _isEntry = false;
    private Vector2 _exitPosition;

    private const float ProcessTick = 0.5f;
    private float _lastTick = 0;

    private readonly Color _exitColor = new(1, 1, 0);
    private readonly Color _entryColor = new(0, 0, 1);
    public override DamageManager.DamageType DamageType { get; set; } = DamageManager.DamageType.Control;

    private MobManager _mobManager;
    private Sprite2D _sprite;
    private AudioStreamPlayer _teleportAudioPlayer;
    private Area2D _area2D;
    private AnimationPlayer _animationPlayer;
    private Godot.Timer _lifeTimer;
    private WormHole _exitHole;


    /// <summary>
    /// Produces text such as "ammos: 4, cooldown: 8.0s", with Cooldown shown to one decimal.
    /// </summary>
    public override string GetTextData()
    {
        return $"ammos: {Ammo}, cooldown: {Cooldown:F1}s";
    }

    public override void _Ready()
    {

        _mobManager = GetNode<MobManager>("/root/Level/MobManager")
            ?? throw new ArgumentNullException("Error: MobManager not found");
        _sprite = GetNode<Sprite2D>("Sprite2D") ?? throw new ArgumentNullException("Error: sprite2D not wire");
        _area2D = GetNode<Area2D>("Area2D") ?? throw new ArgumentNullException("Error area2D not found");
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        _lifeTimer = GetNode<Godot.Timer>("LifeTimer") ?? throw new ArgumentNullException("Error not timer found");

        _animationPlayer.Play("default");

        _lifeTimer.WaitTime = LifeTime;
        _lifeTimer.Start();

        // Only direct children of the shared parent are counted, in tree order, and the list
        // includes this hole.
        var holes = GetChildrenOfType<WormHole>(GetParent());

        // When this is the only hole there is no target. Otherwise the hole takes the exit tint
        // and targets the first hole whose IsExitHole returns true. First throws
        // InvalidOperationException if none does.
        if (holes.Count == 1)
        {
            _isEntry = false;
        }
        else
        {
            _sprite.Modulate = _exitColor;
            _exitHole = holes.First(hole => hole.IsExitHole());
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

    public override void _Process(double delta)
    {
    }

    /// <summary>
    /// Returns an empty list when no child matches. Grandchildren are never included.
    /// </summary>
    private List<T> GetChildrenOfType<T>(Node node) where T : Node
    {
        List<T> list = new();
        var children = node.GetChildren();
        foreach (Node child in children)
        {
            if (child is T tChild)
            {
                list.Add(tChild);
            }
        }
        return list;
    }

    public override void Init(int quality, int level,
        string weaponName = "", string description = "",
        int previewSpriteFrame = 0)
    {
        var nameUsed = string.IsNullOrEmpty(weaponName) ? "Wormhole" : weaponName;
        var descriptionUsed = string.IsNullOrEmpty(description) ? "Creates a teleportation system between two points" : description;
        // A frame of 0 counts as unset and becomes frame 9.
        var previewSpriteFrameUsed = previewSpriteFrame == 0 ? 9 : previewSpriteFrame;
        base.Init(quality, level, nameUsed, descriptionUsed, previewSpriteFrameUsed);
        // These run after base.Init so both stats use the Level and Quality in place once it
        // returns.
        UpdateCooldown();
        UpdateAmmo();
    }

    public override void LevelUp()
    {
        base.LevelUp();
        // Only the cooldown depends on Level, so ammo is left unchanged.
        UpdateCooldown();
    }

    public bool IsExitHole()
    {
        return !_isEntry;
    }

    public override void QualityUp()
    {
        base.QualityUp();
        // Only ammo depends on Quality, so the cooldown is left unchanged.
        UpdateAmmo();
    }

    private void UpdateCooldown()
    {
        // Uses the natural log. With BaseCooldown 10, Level 1 gives 10, and Level 3 gives 10 -
        // 1.10 = 8.90, stored as 8 because the int cast truncates.
        var cooldown = BaseCooldown - Mathf.Log(Level);
        SetStat(weaponStat: VSConstManager.WeaponStat.Cooldown, value: (int)cooldown); // not trusting automatic casting
    }

    private void UpdateAmmo()
    {
        // With BaseAmmo 2, Quality 0 gives 2 and Quality 2 gives 6.
        Ammo = BaseAmmo * (Quality + 1);
        SetStat(weaponStat: VSConstManager.WeaponStat.Ammo, value: Ammo);
    }

    // only exit portal will let you go in
    private void OnAreaEntered(Area2D area)
    {
        if (_isEntry)
        {
            return;
        }

        var parent = area.GetParent();

        // Only Vermine parents are moved, and only while _exitHole is set and not freed.
        // IsInstanceValid returns false for null as well.
        if (parent is Vermine mob && IsInstanceValid(_exitHole))
        {

            var motionComponent = mob.GetNodeOrNull<MotionComponent>("MotionComponent");
            if (motionComponent is not null)
            {
                // Mobs without a MotionComponent skip this and are moved directly.
                motionComponent.GetTween().Kill();
            }

            var wormHoleAnimation = GameManager.Instance.GetPreloadedScene("res://entity/weapons/WormHoleAnimation.tscn")?.Instantiate<Node2D>() ?? throw new ArgumentNullException("Error: WormHoleAnimation scene not found");
            // The effect is placed at the mob's position before the jump and added to the hole's
            // parent, so it is not freed along with the hole.
            wormHoleAnimation.GlobalPosition = mob.GlobalPosition;
            GetParent().AddChild(wormHoleAnimation);

            mob.GlobalPosition = _exitHole.GlobalPosition;
        }
    }

    public void OnLifeTimeOut()
    {
        // Destroys every WormHole under the same parent and then this one, so paired holes vanish
        // together.
        if (!_isEntry)
        {
            var weaponHoles = GetChildrenOfType<WormHole>(GetParent());
            foreach (var weaponHole in weaponHoles)
            {
                if (weaponHole is WeaponBase weapon)
                {
                    weapon.Destroy();
                }
                else
                {
                    weaponHole.QueueFree();
                }
            }
        }

        Destroy();
    }
}
