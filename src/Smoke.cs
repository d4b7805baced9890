/*
 * Plays an exported sprite animation on ready, failing if unassigned, and frees the node when it
 * finishes.
 */
using Godot;
using System;

public partial class Smoke : Node2D
{
	[Export]
	public AnimatedSprite2D SmokeAnimatedSprite;

	public override void _Ready()
	{
		if (SmokeAnimatedSprite == null)
		{
			throw new NullReferenceException("SmokeAnimatedSprite is not assigned.");
		}
		
		SmokeAnimatedSprite.Play();

	}

	public void OnAnimationFinished()
	{
		QueueFree();
	}
}
