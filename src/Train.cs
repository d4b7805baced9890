/*
 * Runs a train that repeatedly crosses the scene along the X axis and damages Vermine it touches.
 * _Ready fixes the start point, a target TravelDistance away in the direction set by
 * StartBackward, and the damage range. It then starts crossings either at once or after
 * InitialDelay. Each crossing, begun by StartCrossing from the repeating timer, moves the train in
 * _Process to the target and back, where it snaps to the start and stops. Area entries pass
 * Vermine parents to HitVermine, which deals a random amount within the precomputed range.
 */
using Godot;
using System;

public partial class Train : Node2D
{
    [Export(PropertyHint.Range, "100, 10000")]
    public int BaseDamages { get; set; } = 5000;

    [Export(PropertyHint.Range, "100, 2000")]
    public float Speed { get; set; } = 800f;

    [Export(PropertyHint.Range, "1000, 10000")]
    public float TravelDistance { get; set; } = 5000f; 

    [Export(PropertyHint.Range, "1, 120")]
    public float CrossingInterval { get; set; } = 10f;

    [Export(PropertyHint.Range, "0, 50")]
    public int DamageVariance { get; set; } = 20;

    [Export] public bool StartBackward { get; set; } = false; 

    [Export(PropertyHint.Range, "0, 60")]
    public float InitialDelay { get; set; } = 0f; 

    private Vector2 _startPosition;
    private Vector2 _targetPosition;
    private bool _isMoving = false;
    private bool _movingForward = true;
    private Area2D _detectionArea;
    private Timer _crossingTimer;
    private AudioStreamPlayer _audioPlayer;
    private int _minDamage;
    private int _maxDamage;
    private int _direction = 1; 

    public override void _Ready()
    {
        // _direction is +1 or -1 and signs every later movement and X comparison, so a backward
        // train's target lies to the left of its start.
        _direction = StartBackward ? -1 : 1;

        _startPosition = GlobalPosition;
        _targetPosition = _startPosition + new Vector2(TravelDistance * _direction, 0);

        // The range is computed only here, so later changes to BaseDamages or DamageVariance don't
        // affect hits.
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

        // Forward travel follows _direction and the return trip its opposite; the step is Speed
        // units per second scaled by the frame time.
        Vector2 moveDirection = _movingForward ? new Vector2(_direction, 0) : new Vector2(-_direction, 0);
        GlobalPosition += moveDirection * Speed * (float)delta;

        if (_movingForward)
        {
            // The test direction depends on the sign, since a backward train reaches its target by
            // decreasing X.
            bool reachedTarget = _direction > 0
                ? GlobalPosition.X >= _targetPosition.X
                : GlobalPosition.X <= _targetPosition.X;

            if (reachedTarget)
            {
                _movingForward = false;
            }
        }
        else
        {
            bool reachedStart = _direction > 0
                ? GlobalPosition.X <= _startPosition.X
                : GlobalPosition.X >= _startPosition.X;

            if (reachedStart)
            {
                // Snapping back cancels any overshoot from the last frame's step, so the next
                // crossing begins exactly at the start.
                GlobalPosition = _startPosition;
                _isMoving = false;
                _movingForward = true;
            }
        }
    }

    public void StartCrossing()
    {
        // A timer tick during an ongoing crossing is ignored rather than restarting the train.
        if (_isMoving) return;

        GlobalPosition = _startPosition;
        _movingForward = true;
        _isMoving = true;

        _audioPlayer?.Play();
    }

    public void StopTrain()
    {
        _isMoving = false;
        // Halting leaves the train where it is; a later StartCrossing jumps it back to the start.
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

    private void UpdateDamageRange()
    {
        // Integer maths truncates: BaseDamages 5000 with DamageVariance 20 gives variance 1000, so
        // hits fall between 4000 and 6000.
        int variance = (BaseDamages * DamageVariance) / 100;
        _minDamage = BaseDamages - variance;
        _maxDamage = BaseDamages + variance;
    }

    private void OnArea2DAreaEntered(Area2D area)
    {
        Node areaParent = area.GetParent();

        // Only areas whose parent node is a Vermine take damage; other areas are ignored.
        if (areaParent is Vermine vermine)
        {
            HitVermine(vermine);
        }
    }

    private void HitVermine(Vermine vermine)
    {
        int damage = GD.RandRange(_minDamage, _maxDamage);

        vermine.GetHit(damage, null, VerminSlayer2.service.DamageManager.DamageType.Slashing);
    }

    private void OnCrossingTimerTimeout()
    {
        StartCrossing();
    }
}
