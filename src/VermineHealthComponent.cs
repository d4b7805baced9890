/*
 * Reacts to its parent Vermine's death in two separate steps. MobDied adds 20 HP through the
 * LevelManager at /root/Level. When the parent's AnimationPlayer finishes "death", a preloaded
 * health scene is instantiated at the parent's global position and added to the current scene.
 * _Ready resolves the parent and its AnimationPlayer and connects both signals, throwing if either
 * connection fails.
 */
using Godot;
using System;

public partial class VermineHealthComponent : Node2D
{
    private const int HealthRestored = 20;

    private Vermine _parentVermine;
    /// <summary>
    /// Latches only the HP grant; the health drop follows the animation signal and has no latch, so
    /// each finished "death" animation spawns another pickup.
    /// </summary>
    private bool _hasRestored = false;
    private AnimationPlayer _animationPlayer;

    public override void _Ready()
    {
        _parentVermine = GetParent<Vermine>();
        if (_parentVermine == null)
        {
            throw new Exception("VermineHealthComponent must be a child of a Vermine node");
        }

        // The AnimationPlayer is looked up as a child of the parent Vermine, not of this
        // component.
        _animationPlayer = _parentVermine.GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new NullReferenceException("Error can't connect to animation player");
         
        var error = _parentVermine.Connect(Vermine.SignalName.MobDied, Callable.From<Vermine>(OnVermineDied));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting MobDied signal: {error}");
        }

        var err = _animationPlayer.Connect(AnimationPlayer.SignalName.AnimationFinished, Callable.From<string>(OnAnimationFinished));
        if (err != Error.Ok)
        {
            throw new ArgumentException($"Error connecting AnimationFinished signal: {err}");
        }
    }

    private void OnVermineDied(Vermine vermine)
    {
        if (_hasRestored) return;
        _hasRestored = true;

        RestoreHealth();
    }

    private void OnAnimationFinished(string animName)
    {
        // Every other animation is ignored, so the pickup appears when the death animation ends
        // rather than when MobDied fires.
        if(animName == "death")
        {
            DropHealth();
        }
    }

    private void RestoreHealth()
    {
        var levelManager = GetNode<LevelManager>("/root/Level") ?? throw new ArgumentNullException("LevelManager not found");
        levelManager.AddHp(HealthRestored);
    }

    private void DropHealth()
    {
        var healthScene = GameManager.Instance.GetPreloadedScene("res://entity/neutral/health.tscn") ?? throw new ArgumentNullException("Error can't init health scene");
        var healthInstance = healthScene.Instantiate<Node2D>();
        healthInstance.GlobalPosition = _parentVermine.GlobalPosition;
        // The pickup is added to the current scene rather than under the Vermine, so its lifetime
        // does not depend on the Vermine node.
        GetTree().CurrentScene.AddChild(healthInstance);
    }
}
