using Godot;

public partial class Diamond : Node2D
{
	public override void _Ready()
	{
	}

	/// <summary>
	/// Picked up by a tap on its tile: the level counts it and the diamond goes.
	/// </summary>
	public void PickUp()
	{
		GetNode<LevelManager>("/root/Level").IncrementDiamonds();
		QueueFree();
	}

	/// <summary>
	/// Removes the diamond after any animation finishes.
	/// </summary>
	private void OnAnimationPlayerAnimationFinished(StringName animName)
	{
		QueueFree();
	}
}
