using Godot;

public partial class Diamond : Node2D
{
	public override void _Ready()
	{
	}

	/// <summary>
	/// Picked up by a tap on its tile: the diamond goes. The level counted it when it dropped.
	/// </summary>
	public void PickUp()
	{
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
