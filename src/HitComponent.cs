/*
 * Label showing a hit value with a pop-up animation; critical hits also turn its font red.
 */
using System;
using Godot;

public partial class HitComponent : Label  
{
	private AnimationPlayer _player;
	public override void _Ready()
	{
		// Needs a child AnimationPlayer node.
		_player = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new ArgumentNullException("Animation player is null");
	}

	public void UpdateValue(int value, bool isCritic = false)
	{
		base.Text = value.ToString();
		_player.Play("pop_up_score");
		if (!isCritic)
			return;
		Set("theme_override_colors/font_color", new Color(1f, 0, 0, 1f));
	} 
}
