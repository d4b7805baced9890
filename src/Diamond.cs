using Godot;

public partial class Diamond : Node2D
{
	public override void _Ready()
	{
	}

	/// <summary>
	/// The only place the diamond removes itself, after any animation finishes.
	/// </summary>
	private void OnAnimationPlayerAnimationFinished(StringName animName)
	{
		QueueFree();
	}
}
