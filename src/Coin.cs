/*
 * Plays its drop animation on entering the tree and frees itself once an animation finishes.
 */
using Godot;
using System;

public partial class Coin : Node2D
{
	private AnimationPlayer _animationPlayer;

	public override void _Ready()
	{
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ??
		                   throw new ArgumentNullException("Error animation player not found");
		_animationPlayer.Play("drop");
	}

	/// <summary>
	/// Ignores animName, so any finished animation frees it.
	/// </summary>
	private void OnAnimationPlayerAnimationFinished(StringName animName)
	{
		QueueFree();
	}
}
