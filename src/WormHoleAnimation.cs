/*
 * One-shot effect sprite: it plays its default animation when ready and frees itself when the
 * animation finishes.
 */
using Godot;
using System;

public partial class WormHoleAnimation : AnimatedSprite2D
{
    public override void _Ready()
    {
        Play("default");
        var error = Connect(SignalName.AnimationFinished, Callable.From(OnAnimationFinished));
        // A failed connection throws, because otherwise the sprite would never free itself.
        if (error != Error.Ok)
        {
            throw new ArgumentException("Error connecting AnimationFinished signal: " + error);
        }
    }

    private void OnAnimationFinished()
    {
        QueueFree();
    }
}
