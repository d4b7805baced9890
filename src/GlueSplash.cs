/*
 * Ground splash that slows any Vermine whose Area2D enters it and reduces its toxicity, then frees
 * itself when its timer runs out. _Ready wires the timer and randomizes the sprite frame.
 * SetLifeTime must come after _Ready, because it starts the timer fetched there.
 */
using Godot;
using System;

public partial class GlueSplash : Node2D
{
    #region exports

    public float SlowedForce { get; set; }

    public float SlowedTime { get; set; }

    public float ToxicityReduction { get; set; } = 0.15f;

    #endregion
    #region attributes

    private float _lifeTime;
    private Timer _lifeTimer;
    private Area2D _area;
    private AnimatedSprite2D _sprite;

    #endregion

    #region godot_Functions

    public override void _Ready()
    {
        _lifeTimer = GetNode<Timer>("Timer") ?? throw new ArgumentNullException("Error: Timer not found");
        _area = GetNode<Area2D>("Area2D") ?? throw new ArgumentNullException("Error: Area2D not found");
        _sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error animated sprite not found");
        RandomNumberGenerator rng = new RandomNumberGenerator();
        rng.Randomize();
        // RandiRange includes both ends, so subtracting one keeps the index valid: four frames
        // give 0 to 3.
        _sprite.Frame = rng.RandiRange(0, _sprite.SpriteFrames.GetFrameCount(_sprite.Animation) - 1);
        _lifeTimer.Timeout += OnLifeTimerTimeout;
    }

    public void SetLifeTime(float time)
    {
        _lifeTime = time;
        _lifeTimer.WaitTime = time;
        _lifeTimer.Start();
    }

    private void OnAreaEntered(Area2D area)
    {
        
        Node areaParent = area.GetParent();
        // Only areas whose direct parent is a Vermine are affected; any other area is ignored.
        if (areaParent is Vermine vermine)
        {
            vermine.SetSlowed(SlowedTime, SlowedForce);
            vermine.ReduceToxicity(ToxicityReduction);
            
        }
    }

    private void OnLifeTimerTimeout()
    {
        QueueFree();
    }

    #endregion
}
