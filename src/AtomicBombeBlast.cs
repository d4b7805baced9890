/*
 * Explosion effect: Init places the blast, damages every IHitable that the LevelManager reports at
 * the map cell under it, then stores the range. Playing the animated sprite in _Ready lets its
 * finish handler free the node. GetTextData formats the stats for display.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

public partial class AtomicBombeBlast : WeaponBase
{
     private static readonly Dictionary<string, Vector2> Directions = new() {
        {"up", new Vector2(0, -1)},
        {"down", new Vector2(0, 1)},
        {"right", new Vector2(1, 0)},
        {"left", new Vector2(-1, 0)},
    };

    public int Range { get; set; } = 3;

    private AnimatedSprite2D _animatedSprite;
    private RayCast2D _ray;
    private Node _blastContainer;
    private LevelManager _levelManager;

    public override void _Ready()
    {
        _animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite") ?? throw new Exception("error no animated sprite found");
        _ray = GetNode<RayCast2D>("RayCast2D") ?? throw new Exception("Error no ray cast 2D");
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("error LevelManager not found");
        _blastContainer = GetParent(); // BlastContainer

        _animatedSprite.Play();
    }

    /// <summary>
    /// Init must run after _Ready, because HitNearMobs needs _levelManager and reads
    /// GlobalPosition, which depends on Position having just been set.
    /// </summary>
    public void Init(Vector2 position, int minDamage, int maxDamage, int range)
    {
        Position = position;
        MinDamage = minDamage;
        MaxDamage = maxDamage;
        HitNearMobs();
        Range = range;
    }

    private void OnAnimatedSpriteAnimationFinished()
    {
        QueueFree();
    }

    private void HitNearMobs()
    {
        // Only the single cell containing the blast's global position is hit; Range is not used
        // here.
        Vector2I originCell = GameManager.Instance.WorldToMap(GlobalPosition);
        List<IHitable> mobList = _levelManager.GetIHitable(originCell);
        

        if (mobList.Count == 0)
        {
            return;
        }

        HitMobs(mobList);
    }

    private void HitMobs(List<IHitable> targets)
    {

        foreach (var mob in targets)
        {
            // Each target gets its own roll, and GD.RandRange is inclusive, so 5 to 8 can yield 5,
            // 6, 7 or 8.
            int damages = GD.RandRange(MinDamage, MaxDamage);
            mob.GetHit(damages, Id, DamageManager.DamageType.Explosive);
        }
    }

    public override string GetTextData()
    {
        return $"range: {Range}, damages: {MinDamage}-{MaxDamage}";
    }
}
