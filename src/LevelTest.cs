/*
 * Scene root script that only logs a message once ready.
 */
using Godot;

public partial class LevelTest : Node2D
{
	
	public override void _Ready()
	{
		GD.Print("LevelTest ready");
	}
}
