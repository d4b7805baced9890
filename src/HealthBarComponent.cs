/*
 * Shows a value on a child progress bar and lets the owner move it vertically.
 */
using Godot;
using System;

public partial class HealthBarComponent : Node2D
{
	private ProgressBar _healthBar;

	public override void _Ready()
	{
		_healthBar = GetNode<ProgressBar>("Panel/HealthBar") ??
			throw new ArgumentNullException("Error healbar not plug");
	}

	public void Update(float value)
	{
		_healthBar.Update(value);
	}

	public void SetHeigh (float height)
	{
		var pos = Position;
		// Y grows downward in Godot, so this places the bar height pixels above the origin.
		pos.Y = -height;
		Position = pos;
	}
}
