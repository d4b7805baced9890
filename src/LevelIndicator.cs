/*
 * Displays one level's completion state and star count through sprite frames. When pressed, it
 * sets GameManager's current level and loads it with a loading screen.
 */
using Godot;
using System;

public partial class LevelIndicator : Node2D {

	[Export] public int LevelId { get; set; }
	
	private AnimatedSprite2D _isFinishedAnimatedSprite;
	private AnimatedSprite2D _starsAnimatedSprite;

	public override void _Ready()
	{
		_isFinishedAnimatedSprite = GetNode<AnimatedSprite2D>("PannelAnimatedSprite2D") ?? throw new Exception("Error animated sprite not found");
		_starsAnimatedSprite = GetNode<AnimatedSprite2D>("StarsAnimatedSprite2D") ?? throw new Exception("Error animated sprite not found");
	}

	public void Init(bool finished, int stars)
	{
		_isFinishedAnimatedSprite.Frame = finished ? 1 : 0;
		// The star count is used directly as the frame index.
		_starsAnimatedSprite.Frame = stars;
	}
	
	public void OnButtonPressed()
	{
		GameManager.Instance.CurrentLevel = LevelId;
		GameManager.Instance.GotoLevelWithLoading();
	}
}
