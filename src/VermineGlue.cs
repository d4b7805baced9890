/*
 * A droppable glue weapon plays its "drop" animation on ready, and when an animation finishes it
 * spreads glue splashes over a disc of tiles around itself and then frees itself. Init, LevelUp
 * and QualityUp derive cooldown, lifetime, ammo, range and slow values from Quality and publish
 * them through SetStat. CreateGlue gets tile offsets within Range, drops those whose ray from the
 * weapon hits something, and places one splash per remaining offset in a shared container under
 * the parent. Init must run before the animation ends, because the lifetime and slow fields stay
 * zero until it does.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

public partial class VermineGlue : WeaponBase, IRangeable, IAerialDropable
{
    public int Range {get;set;} = 1;
    public float BaseLifeTime = 20f;
    public float BaseSlowTime = 10f;
    public float BaseSlowForce = 0.7f;

    private float _lifeTime;
    private float _slowTime;
    private float _slowForce;
    private RayCast2D _ray;
    private PackedScene _splashScene;
    private AnimationPlayer _animator;
    private GameManager _gameManager;

    public override DamageManager.DamageType DamageType {get;set;} = DamageManager.DamageType.Defensive;

    public override string GetTextData()
    {
        return $"range: {Range}, " +
        $"life time: {_lifeTime:F1}s, " +
        $"slow time: {_slowTime:F1}s, " +
        $"cooldown: {Cooldown:F1}s";
    }

    public override void _Ready()
    {
        _ray = GetNode<RayCast2D>("RayCast2D") ?? throw new ArgumentNullException("Error: RayCast2D not found");
        _splashScene = GD.Load<PackedScene>("res://entity/weapons/GlueSplash.tscn");
        _animator = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new ArgumentNullException("Error: AnimationPlayer not found");
        _animator.Play("drop");
    }

    public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
    {
        string name = string.IsNullOrEmpty(weaponName) ? "Glue" : weaponName;
        string desc = string.IsNullOrEmpty(description) ? "Reduce speed of enemy passing by" : description;
        // A frame of 0 counts as unset and falls back to frame 5.
        int frame = previewSpriteFrame == 0 ? 5 : previewSpriteFrame;
        
        base.Init(quality, level, name, desc, frame);
        UpdateCooldown();
        UpdateAmmo();
        UpdatePower();
        UpdateLifetime();
    }
    
    public void MultiplyRange(int factor)
    {
        Range *= factor;
    }

    public int GetRange() => Range;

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

    private void UpdateCooldown()
    {
        // Mathf.Log is the natural log, so quality 1 gives 5 and quality 3 gives about 3.9, which
        // the cast truncates to a stat of 3.
        float cooldown = 5 - Mathf.Log(Quality);
        SetStat(VSConstManager.WeaponStat.Cooldown, (int)cooldown);
    }

    private void UpdateLifetime()
    {
        // The stat is truncated, but the field keeps the fraction: quality 3 gives 21.1 here and
        // 21 in the stat.
        _lifeTime = BaseLifeTime + Mathf.Log(Quality);
        SetStat(VSConstManager.WeaponStat.LifeTime, (int)_lifeTime);
    }

    private void UpdateAmmo()
    {
        Ammo = 1 + Quality;
        SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
    }

    private void UpdatePower()
    {
        // Range accumulates rather than being reset, so Init at quality 2 makes it 1+2=3, and a
        // later call at quality 3 raises it to 6.
        Range += Quality;
        // Quality 2 gives a slow force of 0.9 and a slow time of 11.
        _slowForce = BaseSlowForce + Quality * 0.1f;
        _slowTime = BaseSlowTime + Quality * 0.5f;
        SetStat(VSConstManager.WeaponStat.Range, Range);
    }

    private void CreateGlue()
    {
        Vector2I center = GameManager.Instance.WorldToMap(GlobalPosition);
        List<Vector2> tiles = GetTilesInRadius(center, Range);
        tiles = TrimCollidedTiles(tiles);

        foreach (Vector2 tile in tiles)
        {
            GlueSplash splash = _splashScene.Instantiate<GlueSplash>();
            // Offsets are in tiles, so scaling by TileSize and adding the weapon's local Position
            // places each splash in the parent's space.
            Vector2 splashPos = Position + tile * GameManager.TileSize;
            splash.Position = splashPos;
            AddGlueToContainer(splash);
            splash.SetLifeTime(_lifeTime);
            splash.SlowedForce = _slowForce;
            splash.SlowedTime = _slowTime;
        }
    }

    private void AddGlueToContainer(GlueSplash glue)
    {
        Node2D glueContainer = GetParent().GetNodeOrNull<Node2D>("GlueContainer");
        if (glueContainer == null)
        {
            glueContainer = new Node2D();
            glueContainer.Name = "GlueContainer";
            GetParent().AddChild(glueContainer);
        }

        // A splash at exactly the same position is replaced. QueueFree is deferred, so the old one
        // lingers until the end of the frame.
        foreach (Node node in glueContainer.GetChildren())
        {
            if (node is GlueSplash existingGlue && existingGlue.Position == glue.Position)
            {
                existingGlue.QueueFree();
            }
        }
        glueContainer.AddChild(glue);
    }

    private List<Vector2> TrimCollidedTiles(List<Vector2> tiles)
    {
        List<Vector2> filteredTiles = new List<Vector2>();

        foreach (Vector2 tile in tiles)
        {
            _ray.Enabled = true;
            Vector2 target = tile * GameManager.TileSize;
            _ray.TargetPosition = target;
            // Forcing the update gives the collision result for this target at once instead of
            // after the next physics step.
            _ray.ForceRaycastUpdate();
            if (!_ray.IsColliding())
            {
                filteredTiles.Add(tile);
            }
        }
        
        return filteredTiles;
    }

    private List<Vector2> GetTilesInRadius(Vector2 origin, int radius)
    {
        List<Vector2> tiles = new List<Vector2>();
        // The loop scans a square and keeps points within Euclidean distance. Radius 1 keeps 5
        // tiles, since (1,1) has distance² 2 > 1, and radius 0 keeps only the center.
        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                if (IsInRadius(0, 0, radius, x, y))
                {
                    tiles.Add(new Vector2(x, y));
                }
            }
        }
        return tiles;
    }

    private bool IsInRadius(int x, int y, int r, int px, int py) {
        int dx = x - px;
        int dy = y - py;
        return dx * dx + dy * dy <= r * r;
    }

    /// <summary>
    /// This runs for any finished animation regardless of animName, spawning the glue before
    /// removing the weapon.
    /// </summary>
    private void OnAnimationFinished(string animName)
    {
        CreateGlue();
        QueueFree();
    }
}
