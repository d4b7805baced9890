/*
 * Drives a boss enemy that walks a fixed square around its spawn tile, takes damage through a
 * health component, and on a timer casts either a wave of vermine or a clearing of all weapons.
 * Init, run from _Ready, fetches child nodes, wires signals, then looks up the level's managers by
 * absolute path; SpawnWave and ClearAllWeapons later depend on those references. Each frame
 * _Process advances movement unless the boss is dead or mid-cast, while the cast timer's timeout
 * drives PerformCast. Death hides the health bar, emits BossDied and frees the node once the death
 * animation ends, or at once if there is none.
 */
using Godot;
using System;

public partial class RatBoss : Node2D, IHitable, IBoss
{
    /// <summary>
    /// Passed to the health bar component's SetHeigh during Init.
    /// </summary>
    private const float HealthBarHeight = 250;
    private const float TileSize = 64.0f;
    private const int SquareTileCount = 4;
    /// <summary>
    /// ProcessMovement compares the distance walked on the current side against this value to know
    /// when a corner is reached.
    /// </summary>
    private const float SquareSize = TileSize * SquareTileCount; // 256 pixels per side

    /// <summary>
    /// Parsed by WaveChapter.FromCsvCell when PerformCast picks a wave while the health ratio is
    /// above 0.33.
    /// </summary>
    [Export]
    public string WaveType1 { get; set; } = "[0:5,1:10]"; // Wave with vermine IDs 0 and 1

    /// <summary>
    /// Used instead of WaveType1 once the health ratio is at or below 0.33.
    /// </summary>
    [Export]
    public string WaveType2 { get; set; } = "[2:3,3:5]"; // Wave with vermine IDs 2 and 3
    /// <summary>
    /// Emitted from Die; ConnectToManagers routes it to the LevelManager's OnBossDied.
    /// </summary>
    [Signal]
    public delegate void BossDiedEventHandler();

    /// <summary>
    /// Carries 1 or 2, matching the wave pattern PerformCast chose.
    /// </summary>
    [Signal]
    public delegate void BossSpawnedWaveEventHandler(int waveNumber);

    /// <summary>
    /// Emitted only when at least one weapon was destroyed, carrying how many.
    /// </summary>
    [Signal]
    public delegate void BossClearedWeaponsEventHandler(int weaponCount);

    [Export]
    public float Toxicity { get; set; } = 10.0f;

    /// <summary>
    /// Copied into the cast timer's WaitTime in SetupCastTimer, so changing it after Init does not
    /// alter the timer.
    /// </summary>
    [Export]
    public float CastInterval { get; set; } = 10.0f; // Time between casts in seconds

    [Export]
    public float MovementSpeed { get; set; } = 100.0f; // Pixels per second

    /// <summary>
    /// Each flag is set to true the first time the health ratio falls to its threshold in
    /// OnHealthChanged and is never reset.
    /// </summary>
    private bool _hasSpawnedWave1 = false;
    private bool _hasSpawnedWave2 = false;

    private HealthComponent _healthComponent;
    private HealthBarComponent _healthBarComponent;
    private ProgressBar _healthBar;
    private AnimatedSprite2D _animatedSprite;
    private AnimationPlayer _animationPlayer;
    private Control _hitComponentContainer;
    /// <summary>
    /// True while the cast animation plays; ProcessMovement holds the boss in place until
    /// OnAnimationFinished clears it, and Die clears it too.
    /// </summary>
    private bool _isCasting = false;

    private Shader _blinkingShader;
    private ShaderMaterial _shaderMaterial;
    private MobManager _mobManager;
    private TileMapContainer _tileMapContainer;
    private WeaponManager _weaponManager;
    private Area2D _area2D;
    private Godot.Timer _castTimer;

    /// <summary>
    /// Top-left corner of the patrol square, captured after snapping to the tile center;
    /// SnapToCorner measures every corner from it.
    /// </summary>
    private Vector2 _startPosition;
    private int _currentDirection = 0; // 0=right, 1=down, 2=left, 3=up

    /// <summary>
    /// Pixels walked along the current side; reset to zero at each corner, so any overshoot past
    /// the corner is dropped in favor of the snapped position.
    /// </summary>
    private float _distanceTraveled = 0.0f;

    //animation constants
    private const string AnimWalk = "walk";
    private const string AnimCast = "cast";
    private const string AnimDeath = "death";

    public override void _Ready()
    {
        Init();
    }

    /// <summary>
    /// Node lookups and signal connections throw on failure, so a misassembled scene fails here at
    /// startup rather than later in play.
    /// </summary>
    public void Init()
    {
        // Get components
        _healthComponent = GetNode<HealthComponent>("HealthComponent") ?? throw new NullReferenceException("HealthComponent not found");
        _healthBarComponent = GetNode<HealthBarComponent>("HealthBarBossComponent") ?? throw new NullReferenceException("HealthBarComponent not found");
        _healthBar = GetNode<ProgressBar>("HealthBarBossComponent/Panel/HealthBar") ?? throw new NullReferenceException("HealthBar not found");
        _animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new NullReferenceException("AnimatedSprite2D not found");
        _area2D = GetNode<Area2D>("Area2D") ?? throw new NullReferenceException("Area2D not found");
        _castTimer = GetNode<Godot.Timer>("CastTimer") ?? throw new NullReferenceException("CastTimer not found");
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new NullReferenceException("AnimationPlayer NotFound");
        // Optional: when absent, SpawnHitComponent shows no damage numbers.
        _hitComponentContainer = GetNodeOrNull<Control>("HitComponentContainer");

        _blinkingShader = GD.Load<Shader>("res://shader/blinking.gdshader");
        _shaderMaterial = new ShaderMaterial();

        // Connect signals
        var error = _healthComponent.Connect(HealthComponent.SignalName.Died, Callable.From(OnHealthComponentDied));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting HealthComponent Died signal: {error}");
        }

        error = _healthComponent.Connect(HealthComponent.SignalName.HealthChanged, Callable.From<int, int>(OnHealthChanged));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting HealthComponent HealthChanged signal: {error}");
        }

        error = _animatedSprite.Connect(AnimatedSprite2D.SignalName.AnimationFinished,
            Callable.From(OnAnimationFinished));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting AnimatedSprite2D AnimationFinished signal: {error}");
        }

        // Start walking animation
        PlayWalkAnimation();

        // Setup health bar
        _healthBarComponent.SetHeigh(HealthBarHeight);

        // snap onto current tile
        Position = GameManager.CenterOnTile(Position);
        // Recorded after snapping, so with sides four tiles long every corner of the square also
        // falls on a tile center.
        _startPosition = Position;

        // Incremented here and decremented in OnDeathAnimationFinished, so the count drops only
        // when the boss is actually freed.
        GameManager.MobAlive++;
        SetupCastTimer();
        UpdateHealthBar();
        //Connect to Managers
        if (_mobManager == null || _tileMapContainer == null)
        {
            // Runs only while a manager reference is still unresolved.
            ConnectToManagers();
        }
    }

    /// <summary>
    /// Resolves MobManager and WeaponManager at fixed paths under /root/Level, throwing if either
    /// is absent, then connects BossDied and the tile map's BossDeathLevelAnimationFinished signal
    /// to the LevelManager's handlers.
    /// </summary>
    public void ConnectToManagers()
    {
        _mobManager = GetNodeOrNull<MobManager>("/root/Level/MobManager");
        if (_mobManager == null)
        {
            throw new NullReferenceException("MobManager not found at /root/Level/MobManager");
        }

        _weaponManager = GetNodeOrNull<WeaponManager>("/root/Level/WeaponManager");
        if (_weaponManager == null)
        {
            throw new NullReferenceException("WeaponManager not found at /root/Level/WeaponManager");
        }

        var levelRoot = GetNode<LevelManager>("/root/Level") ?? throw new NullReferenceException("LevelManager not found");
        var error = Connect(SignalName.BossDied, Callable.From(levelRoot.OnBossDied));
        if (error != Error.Ok) throw new ApplicationException("Fail to connect BossDied signal to LevelManager");

        _tileMapContainer = levelRoot.GetNode<TileMapContainer>("TileMapContainer") ?? throw new NullReferenceException("TileMapContainer not found");

        //Item Spawning on the boss' death
        error = _tileMapContainer.Connect(TileMapContainer.SignalName.BossDeathLevelAnimationFinished,
            Callable.From(levelRoot.OnBossDeathLevelAnimationFinished));
        if (error != Error.Ok) throw new ApplicationException("Fail to connect TileMapContainerBossDeathAnimationFinished to levelManager");
    }

    public override void _Process(double delta)
    {

        // Once dead the boss stops moving, so it stays in place while the death animation plays.
        if (_healthComponent.IsDead()) return;

        ProcessMovement(delta);
    }

    #region health components
    public int GetHealth()
    {
        return _healthComponent.GetHealth();
    }
    public bool IsDead()
    {
        return _healthComponent.IsDead();
    }

    /// <summary>
    /// Ignores hits after death and non-positive damage, so zero or negative values neither change
    /// health nor show a number. Damage is credited to GameStatManager only when a weapon id is
    /// given.
    /// </summary>
    public void GetHit(int damages, int? weaponId = null, VerminSlayer2.service.DamageManager.DamageType damageType = VerminSlayer2.service.DamageManager.DamageType.Neutral)
    {
        if (_healthComponent.IsDead()) return;
        if (damages <= 0) return;

        _healthComponent.GetDamage(damages);
        if (weaponId != null)
        {
            GameStatManager.Instance.AddDamages(damages, (int)weaponId);
        }
        SpawnHitComponent(damages);

        // The hit animation plays only if the AnimationPlayer defines get_hit.
        if (_animationPlayer is not null)
        {
            if (_animationPlayer.HasAnimation("get_hit"))
            {
                _animationPlayer.Play("get_hit");
            }
        }
    }

    public float GetToxicity()
    {
        return Toxicity;
    }

    private void OnHealthComponentDied()
    {
        Die();
    }

    /// <summary>
    /// Refreshes the bar from the component's ratio rather than the passed values, then sets each
    /// wave flag once its threshold (0.66 or 0.33) is reached.
    /// </summary>
    private void OnHealthChanged(int currentHealth, int maxHealth)
    {
        var healthRatio = _healthComponent.GetHealthRatio();
        _healthBar.Update(healthRatio);

        // Check for wave spawning thresholds
        var currentHealthRatio = _healthComponent.GetHealthRatio();

        // Wave 1: Spawn at 2/3 health (0.66 threshold)
        if (!_hasSpawnedWave1 && currentHealthRatio <= 0.66f)
        {
            _hasSpawnedWave1 = true;
        }

        // Wave 2: Spawn at 1/3 health (0.33 threshold)
        if (!_hasSpawnedWave2 && currentHealthRatio <= 0.33f)
        {
            _hasSpawnedWave2 = true;
        }
    }

    /// <summary>
    /// Called once in Init so the bar shows the starting ratio before any HealthChanged signal
    /// arrives.
    /// </summary>
    private void UpdateHealthBar()
    {
        var healthRatio = _healthComponent.GetHealthRatio();
        _healthBar.Update(healthRatio);
    }

    /// <summary>
    /// Each hit adds a new HitComponent child showing the damage; the value is set after AddChild,
    /// once the node is in the tree.
    /// </summary>
    private void SpawnHitComponent(int damage)
    {
        if (_hitComponentContainer is not null)
        {
            var hitComponent = GameManager.Instance.HitComponentScene.Instantiate<HitComponent>();
            _hitComponentContainer.AddChild(hitComponent);
            hitComponent.UpdateValue(damage);
        }
    }
    #endregion

    #region Boss Behaviours

    /// <summary>
    /// Runs on each cast timer tick. The cast animation starts first, pausing movement, then
    /// Random.Next(2) gives even odds between a wave and clearing weapons. The wave follows current
    /// health: at ratio 0.5 it spawns WaveType1 as wave 1, at 0.3 WaveType2 as wave 2.
    /// </summary>
    private void PerformCast()
    {
        if (_healthComponent.IsDead()) return;

        PlayCastAnimation();

        Random random = new();
        bool isWave = random.Next(2) == 0;

        if (isWave)
        {
            float healthRatio = _healthComponent.GetHealthRatio();
            if (healthRatio > 0.33f)
            {
                // Spawn Wave 1 (output 1 to enable remove wave 1 in levelManager)
                SpawnWave(WaveType1, 1);
            }
            else
            {
                // Spawn Wave 2 (output 2 to enable remove wave 2 in levelManager)
                SpawnWave(WaveType2, 2);
            }
        }
        else
        {
            ClearAllWeapons();
        }
    }

    /// <summary>
    /// Throws if the managers were never resolved. An empty parse returns without emitting
    /// BossSpawnedWave, so the signal fires only when the pattern produced at least one chapter.
    /// </summary>
    private void SpawnWave(string wavePattern, int waveNumber)
    {
        if (_mobManager == null || _tileMapContainer == null)
        {
            throw new NullReferenceException("Cannot spawn wave: MobManager or TileMap not available");
        }

        var chapters = WaveChapter.FromCsvCell(wavePattern);
        if (chapters.Count == 0)
        {
            return;
        }

        // Candidate spawn cells are the used cells of the ground layer, fetched once per wave and
        // shared by every group.
        var groundCells = _tileMapContainer.GetGround().GetUsedCells();

        foreach (var chapter in chapters)
        {
            foreach (var vermineGroup in chapter.VermineGroups)
            {
                SpawnVermineGroup(groundCells, vermineGroup);
            }
        }
        EmitSignal(SignalName.BossSpawnedWave, waveNumber);
    }

    /// <summary>
    /// Each vermine is loaded by id and initialized with 1 before a tile is chosen. Up to 100
    /// random ground cells are tried, accepting the first where the walls layer has no tile; cells
    /// can repeat, so several vermine may land on the same tile.
    /// </summary>
    private void SpawnVermineGroup(Godot.Collections.Array<Vector2I> groundCells, WaveVermineGroup waveGroup)
    {
        Random random = new();
        for (int i = 0; i < waveGroup.Count; i++)
        {
            var vermine = VermineRepository.Instance.Load(waveGroup.VermineId);
            vermine.Init(1);
            Vector2I spawnTilePos;
            bool emptySpawn = false;
            int attemptNum = 0;

            do
            {
                int randomCellIndex = random.Next(groundCells.Count);
                spawnTilePos = groundCells[randomCellIndex];

                // Check that the tile is a valid empty tile
                int wallId = _tileMapContainer.GetWalls().GetCellSourceId(spawnTilePos);
                emptySpawn = wallId == -1; // If wall is empty we spawn here
                attemptNum++;
            } while (!emptySpawn && attemptNum < 100); // try 100 times to find an empty spawn

            if (!emptySpawn)
            {
                // A vermine that found no free tile is freed and skipped, but the loop still moves on
                // to the next one in the group.
                vermine.QueueFree();
                continue; // We tried for a long time but wasn't able to find an empty spawn, so ignore the vermine
            }

            // Position comes from the ground layer's MapToLocal for the chosen cell, set before
            // the vermine joins MobManager.
            vermine.Position = _tileMapContainer.GetGround().MapToLocal(spawnTilePos);
            _mobManager.AddChild(vermine);
            // Signals are connected only after the vermine is in the tree.
            vermine.ConnectSignals();
        }
    }

    /// <summary>
    /// Runs from the HealthComponent Died signal.
    /// </summary>
    private void Die()
    {
        _healthBarComponent.Hide();
        _isCasting = false;

        // Play death animation, then queue_free via animation callback
        if (_animatedSprite.SpriteFrames != null && _animatedSprite.SpriteFrames.HasAnimation(AnimDeath))
        {
            PlayDeathAnimation();
        }
        else
        {
            // No death animation, cleanup immediately
            OnDeathAnimationFinished();
        }
        // Emitted after cleanup may already have been requested; QueueFree defers deletion to the
        // end of the frame, so the node still exists when listeners run.
        EmitSignal(SignalName.BossDied);
    }

    private void OnDeathAnimationFinished()
    {
        GameManager.MobAlive--;
        QueueFree();
    }
    #endregion

    #region movement and Direction
    /// <summary>
    /// Movement scales with frame time: at 100 px/s and a 0.016 s frame the boss moves 1.6 px,
    /// reaching a corner after about 160 frames.
    /// </summary>
    private void ProcessMovement(double delta)
    {
        if (_isCasting) return;

        float movementThisFrame = MovementSpeed * (float)delta;
        _distanceTraveled += movementThisFrame;

        // Move in current direction
        Vector2 directionVector = GetDirectionVector(_currentDirection);
        Position += directionVector * movementThisFrame;

        // Update sprite direction
        UpdateSpriteDirection();

        // Check if we reached a corner
        if (_distanceTraveled >= SquareSize)
        {
            // Snap to exact corner position to avoid accumulated error
            SnapToCorner();
            _distanceTraveled = 0.0f;
            // Cycles right, down, left, up, a clockwise path on screen that returns to the start
            // after four sides.
            _currentDirection = (_currentDirection + 1) % 4; // Next direction

            UpdateSpriteDirection();
        }
    }

    /// <summary>
    /// Any value outside 0 to 3 yields zero, which would leave the boss standing still.
    /// </summary>
    private Vector2 GetDirectionVector(int direction)
    {
        return direction switch
        {
            0 => Vector2.Right,
            1 => Vector2.Down,
            2 => Vector2.Left,
            3 => Vector2.Up,
            _ => Vector2.Zero
        };
    }

    /// <summary>
    /// The offset is the corner at the end of the side just walked, taken before _currentDirection
    /// advances; finishing direction 1, for example, places the boss at the start plus four tiles
    /// right and four down.
    /// </summary>
    private void SnapToCorner()
    {
        // Calculate the exact corner position based on current direction
        Vector2 cornerOffset = _currentDirection switch
        {
            0 => new Vector2(SquareSize, 0),           // Reached right corner
            1 => new Vector2(SquareSize, SquareSize),  // Reached bottom-right corner
            2 => new Vector2(0, SquareSize),           // Reached bottom-left corner
            3 => Vector2.Zero,                          // Reached top-left corner (back to start)
            _ => Vector2.Zero
        };

        Position = _startPosition + cornerOffset;
    }

    /// <summary>
    /// Only leftward movement flips the sprite; moving right, down or up shows it unflipped.
    /// </summary>
    private void UpdateSpriteDirection()
    {
        _animatedSprite.FlipH = (_currentDirection == 2);
    }
    #endregion

    #region animations
    /// <summary>
    /// Each play helper checks that the animation exists, so a missing one is skipped silently.
    /// </summary>
    private void PlayWalkAnimation()
    {
        if (_animatedSprite.SpriteFrames != null && _animatedSprite.SpriteFrames.HasAnimation(AnimWalk))
        {
            _animatedSprite.Play(AnimWalk);
        }
    }

    private void PlayCastAnimation()
    {
        if (_animatedSprite.SpriteFrames != null && _animatedSprite.SpriteFrames.HasAnimation(AnimCast))
        {
            // Set only when the cast animation exists, so without it the boss keeps moving while a
            // cast takes effect.
            _isCasting = true;
            _animatedSprite.Play(AnimCast);
        }
    }

    private void PlayDeathAnimation()
    {
        if (_animatedSprite.SpriteFrames != null && _animatedSprite.SpriteFrames.HasAnimation(AnimDeath))
        {
            _animatedSprite.Play(AnimDeath);
        }
    }

    /// <summary>
    /// Dispatches on the animation that just ended; any other animation finishing is ignored.
    /// </summary>
    private void OnAnimationFinished()
    {
        // If cast animation finished, resume walking
        if (_animatedSprite.Animation == AnimCast)
        {
            _isCasting = false;
            PlayWalkAnimation();
        }
        // If death animation finished, cleanup
        else if (_animatedSprite.Animation == AnimDeath)
        {
            OnDeathAnimationFinished();
        }
    }
    #endregion

    #region Casting
    /// <summary>
    /// Configures the timer as repeating with CastInterval as its period and connects its timeout
    /// to PerformCast, throwing if the connection fails.
    /// </summary>
    private void SetupCastTimer()
    {
        _castTimer.WaitTime = CastInterval;
        _castTimer.Autostart = true;
        _castTimer.OneShot = false;

        var error = _castTimer.Connect(Godot.Timer.SignalName.Timeout, Callable.From(OnCastTimerTimeout));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting CastTimer timeout signal: {error}");
        }
    }

    private void OnCastTimerTimeout()
    {
        PerformCast();
    }

    private void ClearAllWeapons()
    {
        // A missing reference triggers a fresh lookup, which itself throws if the manager still
        // cannot be found.
        if (_weaponManager == null)
        {
            ConnectToManagers(); // Try to get the reference
        }

        if (_weaponManager == null)
        {
            throw new NullReferenceException("Cannot clear weapons: WeaponManager not available");
        }

        int weaponCount = 0;
        foreach (Node child in _weaponManager.GetChildren())
        {
            // Skips children that are not weapons and weapons already freed or queued for
            // deletion, so each weapon is destroyed and counted once.
            if (child is WeaponBase weapon && IsInstanceValid(weapon) && !weapon.IsQueuedForDeletion())
            {
                weapon.Destroy();
                weaponCount++;
            }
        }

        if (weaponCount > 0)
        {
            EmitSignal(SignalName.BossClearedWeapons, weaponCount);
        }
    }
    #endregion
}
