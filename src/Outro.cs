/*
 * Plays the "outro" animation as soon as the node is ready, and once the AnimationFinished signal
 * reports that animation by name, hands off to the credits scene through GameManager.
 */
using Godot;
using System;

public partial class Outro : Node2D
{
	private AnimationPlayer _animationPlayer;
	public override void _Ready()
	{
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer")
		?? throw new NullReferenceException("AnimationPlayer not found at 'AnimationPlayer'");
		var error = _animationPlayer.Connect(AnimationMixer.SignalName.AnimationFinished, Callable.From<StringName>(OnAnimationFinished));
		if (error != Error.Ok)
			throw new ArgumentException($"Error connecting signal AnimationFinished: {error}");
		_animationPlayer.Play("outro");
	}
	private void OnAnimationFinished(StringName animName)
	{
		// Other animations finishing on the same player are ignored.
		if (animName == "outro")
		{
			EndIntroduction();
		}
	}
	public void EndIntroduction()
	{
		GameManager.Instance.GotoScene("res://scenes/credits.tscn");
	}
}
