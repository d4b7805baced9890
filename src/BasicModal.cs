/*
 * Slides a modal in with the AnimationPlayer child's go_down animation and out with go_up. _Ready
 * must run before either call.
 */
using Godot;
using System;

public partial class BasicModal : Control
{
    private AnimationPlayer _animationPlayer;

    public override void _Ready()
    {
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") 
            ?? throw new ArgumentNullException("AnimationPlayer node not found");
    }

    public virtual void ShowModal()
    {
        _animationPlayer.Play("go_down");
    }

    public void HideModal()
    {
        _animationPlayer.Play("go_up");
    }
}
