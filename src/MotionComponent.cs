/*
 * Moves its parent Node2D across a grid one 128-pixel tile at a time, each step being a linear
 * tween lasting 1/_speed seconds. While no tween runs, _Process rescans the four neighbouring
 * tiles with the raycast. When the set of open directions differs from the previous scan,
 * GetNextDirection picks a heading and Animate updates the sprite. That choice mostly keeps going
 * straight, avoids reversing, and steers toward an active flare. Flare and slow effects last until
 * their timers fire, and Die stops all motion.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using VerminSlayer2.service;
using static VerminSlayer2.service.DamageManager;

public partial class MotionComponent : Node2D
{
    [Export(PropertyHint.Range, "0.1,5.0")] public float Speed { get; set; }

    [Export] public Timer FlareTimer;
    public bool IsDead = false;
    [Export] public AnimatedSprite2D AnimatedSprite;

    private RayCast2D _rayCast;
    private Sprite2D _sprite;

    /// <summary>
    /// Order matters: Right is the fallback when every side is blocked, and scans list open
    /// directions in this order, so two scans of the same surroundings compare equal.
    /// </summary>
    private readonly Vector2[] _directions = { Vector2.Right, Vector2.Up, Vector2.Down, Vector2.Left };
    private Vector2 _currentDirection;

    private Tween _tween;

    private const int TileSize = 128;
    private List<Vector2> _availableDirections;
    /// <summary>
    /// Unfiltered result of the last scan, kept so IsNewDirection can compare against it;
    /// _availableDirections is the filtered copy used for choosing.
    /// </summary>
    private List<Vector2> _scannedDirections;
    private bool _isFlared;
    private Vector2 _flarePosition;

    private bool _isDead = false;
    /// <summary>
    /// Effective speed; slow and multiply effects always scale from the base Speed, so they never
    /// compound.
    /// </summary>
    private float _speed;
    private bool _isSlowed = false;

    public override void _Ready()
    {
        if (AnimatedSprite == null)
        {
            throw new Exception("Error animated sprite not set");
        }

        _rayCast = GetNode<RayCast2D>("RayCast2D") ?? throw new ArgumentNullException("Error no raycast found");
        _sprite = GetNode<Sprite2D>("Sprite2D") ?? throw new ArgumentNullException("Error sprite is not set");

        if (GetParent() != null)
        {
            // Scanning needs the parent, whose position the tweens move.
            _currentDirection = GetNextDirection();
        }
       
        AnimatedSprite.Play("walk_left");

        _speed = Speed;
    }

    public override void _Process(double delta)
    {
        if (_isDead) return;
        // IsNewDirection returns false while a tween runs, so headings change only on tile
        // boundaries.
        if(IsNewDirection() == true)
        {
            _currentDirection = GetNextDirection();
            Animate(_currentDirection);
        }
        Move();
    }

    public Tween GetTween() => _tween;

    public void MultiplySpeed(float factor)
    {
        // Example: Speed 2 and factor 1.5 give 3, so the next step takes about 0.33 s; the running
        // tween keeps its old duration.
        _speed = Speed * factor;
    }

    public void Die()
    {
        _isDead = true;
        // Stopping the tween leaves the parent wherever it is between tiles.
        if (_tween != null && _tween.IsRunning()) _tween.Stop();
    }

    private List<Vector2> GetAvailableDirections()
    {
        List<Vector2> availableDirections = new List<Vector2>();
        foreach (Vector2 dir in _directions)
        {
            // The ray reaches exactly one tile; ForceRaycastUpdate is needed because the target
            // changes several times in one frame.
            _rayCast.TargetPosition = dir * TileSize;
            _rayCast.ForceRaycastUpdate();

            GodotObject collider = null;

            if (_rayCast.IsColliding())
            {
                collider = _rayCast.GetCollider();
            }

            if (collider == null)
            {
                availableDirections.Add(dir);
            }

            else
            {
                // Tile walls, Blocks and any other collider all keep that direction out of the
                // list; a Block is also damaged for 20 on every scan that hits it.
                if (collider is TileMapLayer tileMap){
                    continue;
                }
                if (collider is Block block)
                {
                    block.GetHit(20, damageType: DamageType.Neutral);
                }
            }
        }
        return availableDirections;
    }

    private void MoveTween(Vector2 dir)
    {
        Node2D parent = GetParent() as Node2D;

        if (dir == Vector2.Zero) return;
        _tween = parent.CreateTween();

        var targetPosition = parent.Position + dir * TileSize;
        float time = 1f / _speed;

        _tween
            .TweenProperty(parent, "position", targetPosition, time)
            .SetTrans(Tween.TransitionType.Linear)
            .SetEase(Tween.EaseType.InOut);

        _tween.Play();
    }

    public void Redirect(Vector2 newDirection)
    {
        _currentDirection = newDirection;
    }

    private void Animate(Vector2 dir)
    {
        switch (dir)
        {
            // Zero shares the mirrored sideways walk with Right; Up and Down keep the previous
            // animation and flip when the frames lack that animation.
            case var _ when dir == Vector2.Zero:
            case var _ when dir == Vector2.Right:
                AnimatedSprite.Play("walk_left");
                AnimatedSprite.FlipH = true;
                break;
            case var _ when dir == Vector2.Left:
                AnimatedSprite.Play("walk_left");
                AnimatedSprite.FlipH = false;
                break;
            case var _ when dir == Vector2.Up:
                if(AnimatedSprite.SpriteFrames.HasAnimation("walk_up")) AnimatedSprite.Play("walk_up");
                break;
            case var _ when dir == Vector2.Down:
                if (AnimatedSprite.SpriteFrames.HasAnimation("walk_down")) AnimatedSprite.Play("walk_down");
                break;   
        }
    }

    private Vector2 GetNextDirection()
    {
        _scannedDirections = GetAvailableDirections();
        _availableDirections = new List<Vector2>(_scannedDirections);

        // Boxed in on all sides, the heading falls back to Right.
        if (_availableDirections.Count == 0)
        {
            return _directions[0];
        }

        else if (_availableDirections.Count == 1)
        {
            return _availableDirections[0];
        }

        else
        {
            // With a flare, the direction pointing most toward it wins unless it would reverse. In
            // that case the code falls through to a random pick among all open directions,
            // reversal included.
            if (_isFlared)
            {
                var closestDir = ClosestDirToFlare(_availableDirections, _flarePosition);
                if (closestDir != GetOppositeDirection())
                {
                    _availableDirections = new List<Vector2>
                    {
                       closestDir
                    };
                }
            }
            else
            {
                Vector2 oppositeDir = GetOppositeDirection();
                _availableDirections.Remove(oppositeDir);

                // Nine times in ten the current heading is kept if still open; otherwise the pick
                // is random among the open, non-reversing directions.
                if (_availableDirections.Contains(_currentDirection) && (new Random()).Next(10) < 9)
                {
                    return _currentDirection;
                }
            }
            int roll = new Random().Next(_availableDirections.Count);
            return _availableDirections[roll];
        }

    }

    private Vector2 ClosestDirToFlare(List<Vector2> availableDirections, Vector2 flarePosition)
    {
        var bestMove = availableDirections[0];

        var targetVector = flarePosition - GlobalPosition;
        // The first angle stays signed, but comparisons use absolute values. Example: a flare at
        // (100, -10) relative to this node is about 0.1 rad from Right and about 1.47 rad from Up,
        // so Right wins.
        var bestAngle = targetVector.AngleTo(bestMove);
        foreach (var dir in availableDirections)
        {
            var angle = targetVector.AngleTo(dir);
            if (Mathf.Abs(angle) < Mathf.Abs(bestAngle))
            {
                bestMove = dir;
                bestAngle = Mathf.Abs(angle);
            }
        }
        return bestMove;
    }

    private bool IsNewDirection()
    {
        bool isRunning = false;

        if (_tween != null) {
            isRunning = _tween.IsRunning();
        }

        if (isRunning) return false;
        List<Vector2> lastDirections = GetAvailableDirections();
        return !lastDirections.SequenceEqual(this._scannedDirections);
    }

    public void SetFlare(Vector2 position, float duration)
    {
        // A second flare during an active one is ignored and does not extend the timer.
        if (_isFlared) return;

        _flarePosition = position;
        _isFlared = true;

        _sprite.Show();
        FlareTimer.Start(duration);
    }

    public void OnFlareTimerTimeout()
    {
        _isFlared = false;
        _sprite.Hide();
    }

    private void Move()
    {
        if (_tween != null && _tween.IsRunning()) return;

        MoveTween(_currentDirection);
    }

    public void SetSlowed(float slowedTime, float slowedForce)
    {
        // Only one slow applies at a time. On timeout, _speed resets to base Speed, which also
        // drops any earlier MultiplySpeed factor.
        if (_isSlowed) return;
        _isSlowed = true;
        Timer slowedTimer = new Timer();
        slowedTimer.WaitTime = slowedTime;
        slowedTimer.OneShot = true;
        slowedTimer.Timeout += () =>
        {
            _speed = Speed;
            slowedTimer.QueueFree();
            _isSlowed = false;
        };
        this.AddChild(slowedTimer);

        slowedTimer.Start();
        _speed = Speed * slowedForce;
    }

    public Vector2 GetOppositeDirection()
    {
        // A zero or non-cardinal heading has no opposite, and Zero is never in the open list, so
        // nothing is removed.
        if (_currentDirection.Equals(Vector2.Up)) return Vector2.Down;
        else if (_currentDirection.Equals(Vector2.Down)) return Vector2.Up;
        else if (_currentDirection.Equals(Vector2.Left)) return Vector2.Right;
        else if (_currentDirection.Equals(Vector2.Right)) return Vector2.Left;
        else return Vector2.Zero;
    }

    public void SetNewDirection(Vector2 newDirection)
    {
        // Stores the reverse of the given vector, so passing Up makes the heading Down;
        // non-cardinal input leaves the heading unchanged.
        if (newDirection.Equals(Vector2.Up)) _currentDirection = Vector2.Down;
        if (newDirection.Equals(Vector2.Down)) _currentDirection = Vector2.Up;
        if (newDirection.Equals(Vector2.Left)) _currentDirection = Vector2.Right;
        if (newDirection.Equals(Vector2.Right)) _currentDirection = Vector2.Left;
    }

}
