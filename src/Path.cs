/*
 * Hidden, zero-height path segment that is revealed either instantly or by a half-second height
 * tween that, when finished, starts its child's tween, growing a chain one piece at a time.
 */
using Godot;

public partial class Path : Panel
{
	[Export]
	public Path child {get; set;}

	[Export]
	public int levelId {get;set;}

 	private float _initialHeight;

	public override void _Ready()
	{
		Hide();
		// The editor height is captured before collapsing so both reveal methods can restore it.
		_initialHeight = Size.Y;
		Size = new Vector2(Size.X, 0);
	}

	public void ShowGrowthed()
	{
		Show();
		Size = new Vector2(Size.X, _initialHeight);
	}

	public void PlayGrowAnimation()
	{
		Show();
		var tween= CreateTween();
		tween.TweenProperty(this, "size:y", _initialHeight, 0.5);
		if (child != null)
		{
			tween.TweenCallback(Callable.From(()=>this.child.PlayGrowAnimation()));
		}
	}
}
