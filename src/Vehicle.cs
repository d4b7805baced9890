/*
 * Sends the node along the X axis from where it stands in _Ready out to TravelDistance and back,
 * and damages Vermine it touches on the way. _Ready fixes the start and target points and the
 * damage range, then launches a first crossing at once or after InitialDelay and arms a repeating
 * timer for later ones. StartCrossing only raises the moving flag, and _Process moves the node
 * each frame, turning at the target and stopping at the start. While the flag is set, areas
 * entering the detection area trigger a random hit.
 */
using Godot;

/// <summary>
/// Véhicule automatique qui traverse l'écran et inflige des dégâts aux vermines
/// </summary>
public partial class Vehicle : Node2D
{
    #region Exports

    [Export(PropertyHint.Range, "100,10000")]
    public int BaseDamages { get; set; } = 5000;

    [Export(PropertyHint.Range, "100,2000")]
    public float Speed { get; set; } = 800.0f;

    [Export(PropertyHint.Range, "0,10000")]
    public float TravelDistance { get; set; } = 5000.0f;

    [Export(PropertyHint.Range, "1,120")]
    public float CrossingInterval { get; set; } = 5.0f;

    [Export(PropertyHint.Range, "0,50")]
    public int DamageVariance { get; set; } = 20;

    [Export]
    public bool StartBackward { get; set; } = false;

    [Export(PropertyHint.Range, "0,60")]
    public float InitialDelay { get; set; } = 0.0f;

    #endregion

    #region State

    private Vector2 _startPosition;
    private Vector2 _targetPosition;
    private bool _isMoving = false;
    private bool _movingForward = true;
    private Area2D _detectionArea;
    private Timer _crossingTimer;
    private AudioStreamPlayer _audioPlayer;
    private int _minDamage;
    private int _maxDamage;
    /// <summary>
    /// Axis sign of the outward leg: 1 goes right, -1 goes left (StartBackward); the return leg
    /// uses its negation.
    /// </summary>
    private int _direction = 1;

    #endregion

    #region Lifecycle

    public override void _Ready()
    {
        _direction = StartBackward ? -1 : 1;
        _startPosition = GlobalPosition;
        // The target is fixed here; changing TravelDistance later doesn't move it.
        _targetPosition = _startPosition + new Vector2(TravelDistance * _direction, 0);
        // The range is computed only here, so later changes to BaseDamages or DamageVariance need
        // another UpdateDamageRange call.
        UpdateDamageRange();

        _detectionArea = GetNode<Area2D>("Area2D");
        if (_detectionArea != null)
        {
            _detectionArea.CollisionLayer = 2;
            _detectionArea.CollisionMask = 2;
        }

        _audioPlayer = GetNodeOrNull<AudioStreamPlayer>("AudioStreamPlayer");

        _crossingTimer = new Timer();
        _crossingTimer.WaitTime = CrossingInterval;
        _crossingTimer.OneShot = false;
        _crossingTimer.Timeout += OnCrossingTimerTimeout;
        AddChild(_crossingTimer);
        // The repeating timer starts with the first crossing, so with InitialDelay set no timed
        // crossing fires before the delayed one.
        if (InitialDelay <= 0)
            _crossingTimer.Start();

        if (InitialDelay > 0)
        {
            var initialDelayTimer = new Timer();
            initialDelayTimer.WaitTime = InitialDelay;
            initialDelayTimer.OneShot = true;
            // This one-shot timer starts the first crossing and the repeating timer, then frees
            // itself.
            initialDelayTimer.Timeout += () =>
            {
                StartCrossing();
                _crossingTimer.Start();
                initialDelayTimer.QueueFree();
            };
            AddChild(initialDelayTimer);
            initialDelayTimer.Start();
        }
        else
        {
            StartCrossing();
        }
    }

    public override void _Process(double delta)
    {
        if (!_isMoving) return;

        var direction = _movingForward ? new Vector2(_direction, 0) : new Vector2(-_direction, 0);
        // One frame's step can pass the target or start; the checks below use >= or <= so an
        // overshoot still counts.
        GlobalPosition += direction * Speed * (float)delta;

        if (_movingForward)
        {
            bool reached = _direction > 0
                ? GlobalPosition.X >= _targetPosition.X
                : GlobalPosition.X <= _targetPosition.X;

            if (reached)
            {
                _movingForward = false;
            }
        }
        else
        {
            bool returned = _direction > 0
                ? GlobalPosition.X <= _startPosition.X
                : GlobalPosition.X >= _startPosition.X;

            if (returned)
            {
                // Snapping back removes the overshoot of the last frame, so every crossing begins
                // from the exact start.
                GlobalPosition = _startPosition;
                _isMoving = false;
                _movingForward = true;
            }
        }
    }

    #endregion

    #region Public Methods

    public void StartCrossing()
    {
        // Timer ticks during a trip are dropped: with defaults a round trip takes 2*5000/800 =
        // 12.5 s, so ticks at 5 s and 10 s do nothing and the next trip starts at 15 s.
        if (_isMoving) return;

        GlobalPosition = _startPosition;
        _movingForward = true;
        _isMoving = true;
        _audioPlayer?.Play();
    }

    public void StopVehicle()
    {
        // Halts mid-path without resetting; a later StartCrossing snaps back to the start first.
        _isMoving = false;
        _crossingTimer?.Stop();
    }

    public void SetCrossingInterval(float interval)
    {
        CrossingInterval = interval;
        if (_crossingTimer != null)
        {
            _crossingTimer.WaitTime = interval;
        }
    }

    public bool IsMoving => _isMoving;

    #endregion

    #region Private Methods

    private void UpdateDamageRange()
    {
        // Integer maths: 5000 * 20 / 100 = 1000, giving damage from 4000 to 6000; fractions are
        // truncated.
        int variance = (BaseDamages * DamageVariance) / 100;
        _minDamage = BaseDamages - variance;
        _maxDamage = BaseDamages + variance;
    }

    #endregion

    #region Signal Callbacks

    private void OnArea2DAreaEntered(Area2D area)
    {
        // Both the outward and return legs deal damage.
        if (!_isMoving) return;

        var parent = area.GetParent();
        if (parent is Vermine vermine)
        {
            HitVermine(vermine);
        }
    }

    private void HitVermine(Vermine vermine)
    {
        // Both bounds are inclusive in GD.RandRange.
        int damage = GD.RandRange(_minDamage, _maxDamage);
        vermine.GetHit(damage, null, VerminSlayer2.service.DamageManager.DamageType.Slashing);
    }

    private void OnCrossingTimerTimeout()
    {
        StartCrossing();
    }

    #endregion
}
