/*
 * A droppable bomb weapon that explodes when its explode timer runs out or when it is hit,
 * whichever comes first. On explosion it plays a sound and an animation, then spreads blast
 * objects outward in rings over the ground tiles around its own tile. The centre ring spawns at
 * once, and each ring of radius r spawns after r * WaveSpawn seconds through a one-shot child
 * timer. The node frees itself after twice the delay of the last ring. Damage, ammo, range and
 * cooldown are recomputed from Quality and Level by Init, LevelUp and QualityUp, and each is sent
 * to the tooltip through SetStat.
 */
using Godot;
using System;
using VerminSlayer2.service;

public partial class AtomicBombe : WeaponBase, IRangeable, IDamageable, IAerialDropable
{
    // Wave speed - 0.1 is fast while 0.5 is slow
    private const double WaveSpawn = 0.3;

    private int _power;
    /// <summary>
    /// Whichever of OnExplodeTimerTimeout or GetHit runs first sets this flag, and the other then
    /// returns early, so Explode runs at most once.
    /// </summary>
    private bool _hasExploded = false;
    private Timer _endLifeTimer;
    private Timer _explodeTimer;
    private PackedScene _bombeBlastScene;
    private Node _bombeBlastContainer;
    private AnimatedSprite2D _sprite;
    private MobManager _mobManager;
    private LevelManager _levelManager;

    [Export(PropertyHint.Range, "0.5,10.0")] public float TimeUp = 3.5f;
    [Export(PropertyHint.Range, "0.5,60.0")] public float BaseCooldown = 30.0f; // Replenish time in seconds
    [Export(PropertyHint.Range, "1,20")] public int BasePower = 5;
    [Export(PropertyHint.Range, "1,1000")] public int BaseDamages { get; set; } = 250;
    [Export] public AudioStreamPlayer ExplosionSoundPlayer { get; set; }
    public int Range { get; set; }
    public override DamageManager.DamageType DamageType { get; set; } = DamageManager.DamageType.Explosive;

    /// <summary>
    /// fetches the text data for a particular element
    /// </summary>
    /// <returns></returns>
    public override string GetTextData()
    {
        return $"damages: {MinDamage}-{MaxDamage}, ammos: {Ammo}, cooldown {Cooldown:F1}s";
    }

    /// <summary>
    /// initialize the bombe with the required elements
    /// </summary>
    public override void _Ready()
    {
        // Resources and nodes are resolved once, and each throw expression stops _Ready with a
        // named error when a lookup yields null.
        _bombeBlastScene = GD.Load<PackedScene>("res://entity/weapons/AtomicBombeBlast.tscn") ?? throw new ArgumentNullException("Error: AtomicBombeBlastScene not found");
        _bombeBlastContainer = GetNode<Node>("BombeBlastContainer") ?? throw new ArgumentNullException("Error: BombeBlastContainer not found");
        _sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error: AnimatedSprite not found");
        _explodeTimer = GetNode<Timer>("ExplodeTimer") ?? throw new ArgumentNullException("Error timer not set");
        _endLifeTimer = GetNode<Timer>("EndLifeTimer") ?? throw new ArgumentNullException("Error timer not set");
        _mobManager = GetNode<MobManager>("/root/Level/MobManager") ?? throw new ArgumentNullException("Error: MobManager not found");
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new ArgumentNullException("Error: LevelManager not found");
    }

    /// <summary>
    /// initialize the bombe
    /// + update its initial values (damages, cooldown, ammos) and transfer stats to tooltip
    /// </summary>
    /// <param name="quality"></param>
    /// <param name="level"></param>
    public override void Init(int quality, int level, string weaponName = "", string description = "", int previewSpriteFrame = 0)
    {
        // Empty arguments fall back to the bombe's own name, description and preview frame 8, so a
        // caller that passes frame 0 gets frame 8.
        var name = string.IsNullOrEmpty(weaponName) ? "Atomic Bombe" : weaponName;
        var desc = string.IsNullOrEmpty(description) ? "Inflicts heavy damage to all enemies in the area" : description;
        var spriteFrame = previewSpriteFrame == 0 ? 8 : previewSpriteFrame;
        
        // The Update calls that follow read Quality and Level, so they run after the base
        // initialisation.
        base.Init(quality, level, name, desc, spriteFrame);
        UpdateCooldown();
        UpdateDamages();
        UpdateAmmo();
        UpdatePower();
    }
    public void MultiplyDamages(int factor)
    {
        // This scales only the current values, and a later UpdateDamages (from QualityUp)
        // recomputes them from BaseDamages and drops the multiplication.
        MinDamage *= factor;
        MaxDamage *= factor;
    }

    public void MultiplyRange(int factor)
    {
        // A later UpdatePower likewise resets Range from Quality and BasePower.
        Range *= factor;
    }

    public int GetRange()
    {
        return Range;
    }

    /// <summary>
    /// increases the level of the bombe and updates its cooldown
    /// </summary>
    public override void LevelUp()
    {
        base.LevelUp();
        // Cooldown is the only stat that depends on Level.
        UpdateCooldown();
    }

    /// <summary>
    /// increases the quality of the bombe and updates its ammos, power and damages
    /// </summary>
    public override void QualityUp()
    {
        base.QualityUp();
        UpdateAmmo();
        UpdatePower();
        UpdateDamages();
    }

    private void UpdateCooldown()
    {
        // The cooldown shrinks with the natural log of Level: level 1 gives 30 - 0 = 30, and level
        // 10 gives 30 - 2.30 = 27.7, which is stored truncated as 27.
        float computedCooldown = BaseCooldown - Mathf.Log(Level);
        SetStat(VSConstManager.WeaponStat.Cooldown, (int)computedCooldown);
    }

    private void UpdateDamages()
    {
        // With BaseDamages 250 and Quality 2, the total is 750 and the spread is 750 / 8 = 93,
        // giving Min 657, Max 843 and a tooltip value of 750.
        int computedDmg = BaseDamages + (BaseDamages * Quality);
        MinDamage = computedDmg - computedDmg / 8;
        MaxDamage = computedDmg + computedDmg / 8;
        SetStat(VSConstManager.WeaponStat.Dammages, (MinDamage + MaxDamage) / 2);
    }

    private void UpdateAmmo()
    {
        // +1 at creation
        Ammo = Quality + 1;
        SetStat(VSConstManager.WeaponStat.Ammo, Ammo);
    }

    private void UpdatePower()
    {
        // With Quality 2 and BasePower 5, Range is 11, so 11 rings spawn around the centre tile.
        Range = (Quality * 3) + BasePower;
        SetStat(VSConstManager.WeaponStat.Range, Range);
    }

    /// <summary>
    /// when the timer passed (to let time the bombe to free its moves), explode
    /// </summary>
    private void OnExplodeTimerTimeout()
    {
        if (_hasExploded)
            return;

        _hasExploded = true;
        Explode();
    }
    private void Explode()
    {
        // Play(0) starts the sound from its beginning.
        ExplosionSoundPlayer.Play(0);

        CreateWaveExplosion();
        // With Range 11, the last ring fires at 3.3 s and the node is freed at 6.6 s, so pending
        // ring timers, which are children, run before being freed with it.
        _endLifeTimer.WaitTime = Range * 2 * WaveSpawn;
        _endLifeTimer.Start();

        _sprite.Play("explode");
    }

    private void OnLifeTimerEnded()
    {
        // QueueFree also removes the children, including the blast container and its blasts.
        QueueFree();
    }

    public void OnAnimationFinished()
    {
        // Hiding the sprite keeps the finished animation from lingering until the lifetime timer
        // ends.
        _sprite.Hide();
    }

    private void CreateWaveExplosion()
    {
        Vector2I originTile = GameManager.Instance.WorldToMap(GlobalPosition);
        for (int r = 0; r <= Range; r++)
        {
            Godot.Collections.Array<Vector2I> waveTiles = GetTilesAtExactRadius(originTile, r);
            // A ring left with no ground tiles is skipped entirely, and no timer is created for
            // it.
            waveTiles = RemoveTilesNotGround(waveTiles);
            if (waveTiles.Count > 0)
            {
                if (r == 0)
                {
                    // The centre tile blasts at once, with no timer.
                    CreateExplosionWave(waveTiles);
                    continue;
                }

                var timer = new Timer();
                AddChild(timer);
                
                // waveTiles is declared inside the loop, so each closure captures its own ring.
                timer.Connect(Timer.SignalName.Timeout, Callable.From(() => CreateExplosionWave(waveTiles)));
                timer.OneShot = true;
                // Ring 1 fires at 0.3 s and ring 4 at 1.2 s.
                timer.Start(r * WaveSpawn);
            }
        }
    }

    private Godot.Collections.Array<Vector2I> RemoveTilesNotGround(Godot.Collections.Array<Vector2I> tiles)
    {
        Godot.Collections.Array<Vector2I> groundTiles = new Godot.Collections.Array<Vector2I>();
        foreach (var tile in tiles)
        {
            if (_levelManager.TileIsGroundAndNotWall(tile))
            {
                groundTiles.Add(tile);
            }
        }
        return groundTiles;
    }

    /// <summary>
    /// get all the tiles whose rounded distance to the origin equals the radius
    /// </summary>
    private Godot.Collections.Array<Vector2I> GetTilesAtExactRadius(Vector2I origin, int radius)
    {
        Godot.Collections.Array<Vector2I> tiles = new Godot.Collections.Array<Vector2I>();

        if (radius == 0)
        {
            tiles.Add(origin);
            return tiles;
        }

        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                // The rounded distance is never below max(|x|, |y|), so every cell within rounded
                // distance Range lands in exactly one ring. For radius 1, (1,1) has distance 1.41,
                // which rounds to 1, so ring 1 is all 8 neighbours.
                int distance = Mathf.RoundToInt(Mathf.Sqrt((x * x) + (y * y)));
                if (distance == radius)
                {
                    tiles.Add(origin + new Vector2I(x, y));
                }
            }
        }        
        return tiles;
    }

    /// <summary>
    /// create one BombeBlast object on each tile of the wave
    /// </summary>
    private void CreateExplosionWave(Godot.Collections.Array<Vector2I> waveTiles)
    {
        foreach (Vector2I tile in waveTiles)
        {
            AtomicBombeBlast blast = _bombeBlastScene.Instantiate<AtomicBombeBlast>() ?? throw new ArgumentNullException();
            // Blasts carry the bombe's Id.
            blast.Id = Id;
            _bombeBlastContainer.AddChild(blast);

            Vector2 tileWorldPosition = GameManager.Instance.MapToLocal(tile);
            // The blast position is given as an offset from the bombe's Position, because blasts
            // live under its container.
            Vector2 blastLocalPosition = tileWorldPosition - this.Position;

            blast.Init(blastLocalPosition, MinDamage, MaxDamage, Range);
        }
    }

    public void GetHit()
    {
        // A hit while the explode timer is still running detonates the bombe early, through the
        // same guard.
        if (_hasExploded)
            return;

        _hasExploded = true;
        Explode();
    }

    public void OnResetDataButtonPressed()
    {
        // Player data is reset and written to storage at once.
        PlayerInfoManager.Instance.Reset();
        PlayerInfoManager.Instance.Save();
    }

    public void OnSetAdminDataButtonPressed()
    {
        // Player data is replaced with test data and saved.
        PlayerInfoManager.Instance.InitializeTestData();
        PlayerInfoManager.Instance.Save();
    }

    public void OnBackButtonPressed()
    {
        // Returns to the main map scene.
        GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
    }
}
