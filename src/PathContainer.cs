/*
 * On startup shows every child Path whose levelId is below the player's Level fully grown and
 * hides the rest; PlayGrowAnimation centres the camera on one level's segment and grows it.
 */
using Godot;
using System;

public partial class PathContainer : Node2D
{	
	private CameraMainMap _camera;
	
	public override void _Ready()
	{
		_camera = GetNode<CameraMainMap>("../../Camera2D")
		?? throw new ArgumentNullException("Camera2D not found");

		foreach(Path child in GetChildren())
		{
			if (child.levelId <= PlayerInfoManager.Instance.Level-1)
				child.ShowGrowthed();
			else
				child.Hide();
		}
	}

	public void PlayGrowAnimation(int levelId)
	{
		foreach(Path child in GetChildren())
		{
			if (child.levelId == levelId)
			{
				_camera.SetPosition(child.GlobalPosition);
				child.PlayGrowAnimation();
				break;
			}
		}
	}
}
