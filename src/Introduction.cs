/*
 * Plays the "introduction" animation when the scene is ready. When the animation finishes, or when
 * skip is pressed, the intro is marked as played, that is saved, and the game switches to the main
 * map.
 */
using Godot;
using System;

public partial class Introduction : Node2D
{
    private AnimationPlayer _animationPlayer;

    public override void _Ready()
    {
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer")
                            ?? throw new NullReferenceException("AnimationPlayer not found at 'AnimationPlayer'");

        var err = _animationPlayer.Connect(
            AnimationPlayer.SignalName.AnimationFinished,
            Callable.From<StringName>(OnAnimationFinished)
        );
        // A failed connection throws, so the intro never runs without its end handler.
        if (err != Error.Ok)
            throw new ArgumentException($"Error connecting signal AnimationFinished: {err}");
        _animationPlayer.Play("introduction");

    }

    private void OnAnimationFinished(StringName animName)
    {
        // Other animations finishing are ignored.
        if (animName == "introduction")
        {
            EndIntroduction();
        }
    }

    private void OnSkipButtonPressed()
    {
        _animationPlayer.Stop();
        EndIntroduction();
    }

    public void EndIntroduction()
    {
        // The flag is saved before the scene changes, so it is already persisted when the main map
        // loads.
        PlayerInfoManager.Instance.SetIntroWasPlayed(true);
        PlayerInfoManager.Instance.Save();

        // move to the main map
        GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
    }
}
