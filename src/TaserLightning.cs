/*
 * Plays the lightning sprite's default animation on ready and frees the node when its life timer
 * times out.
 */
using Godot;
using System;

public partial class TaserLightning : Node2D
{
	private AnimatedSprite2D _animatedSprite;

	public override void _Ready()
	{
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error: no animated sprite 2D found");

		_animatedSprite.Play("default");
	}

	private void OnLifeTimerTimeout()
	{
		QueueFree();
	}
}
