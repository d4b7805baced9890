/*
 * Sends the player to the introduction scene if it has not been played yet. Otherwise it sets the
 * cursor and music, shows the coin count, caches the scene nodes and shows the next-map button
 * from level 20. It also plays any pending path grow animation and moves the camera onto the
 * current level's indicator. TriggerPathAnimation only stores a level id that _Ready consumes, so
 * it must be called before _Ready runs. The button handlers hand scene changes to GameManager, and
 * the seventh IncrementAdminCounter call grants admin.
 */
using System;
using System.Runtime.CompilerServices;
using Godot;

public partial class MainMap : Node2D
{
	private PathContainer _pathContainer;
	private CameraMainMap _camera;
	private Node2D _levelButtonContainer;
	private TextureButton _nextMapButton;
	/// <summary>
	/// Cleared right after _Ready plays it, so each trigger grows its path once.
	/// </summary>
	private int? _triggeredPathAnimation = null;  // Is set on trigger
	private int _adminCounter = 0;


	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		if (!PlayerInfoManager.Instance.IntroWasPlayed)
		{
			// Deferred so the scene change happens at idle time, outside _Ready.
			CallDeferred(nameof(this.GoToIntroduction));
		}
		else
		{
			CursorManager.Instance.SetNavigationCursor();

			AudioService.Instance.PlayMusic("res://assets/audio/main_menu_theme.mp3");

			// update coin label
			var coinLabel = GetNode<Label>("UserInterface/CoinPanel/CoinCountLabel") ?? throw new ArgumentNullException("Error coin label not found");
			coinLabel.Text = PlayerInfoManager.Instance.Coins.ToString();

			// sewer level show
			_pathContainer = GetNode<PathContainer>("WorldMapTextureRect/PathContainer") ?? throw new ArgumentNullException("Error path container not found");
			_camera = GetNode<CameraMainMap>("Camera2D") ?? throw new ArgumentNullException("Error camera not found");
			_levelButtonContainer = GetNode<Node2D>("WorldMapTextureRect/LevelButtonContainer") ?? throw new ArgumentNullException("Error level button container not found");
			_nextMapButton = GetNode<TextureButton>("NextMapButton") ?? throw new ArgumentNullException("Error next map button not found");
			// At level 19 the button stays hidden, and at level 20 it appears.
			_nextMapButton.Visible = PlayerInfoManager.Instance.Level >= 20;
			var animPlayer = GetNodeOrNull<AnimationPlayer>("AnimationPlayer");
			if (animPlayer != null)
			{
				animPlayer.Play("next_map_float");
			}

			if (_triggeredPathAnimation.HasValue)
			{
				_pathContainer.PlayGrowAnimation(_triggeredPathAnimation.Value);
				_triggeredPathAnimation = null;
			}

			// A brand-new player at level 0 sees the first path grow even without a trigger.
			if (PlayerInfoManager.Instance.Level == 0)
			{
				_pathContainer.PlayGrowAnimation(0);
			}

			SetCameraOnCurrentLevel();
		}
	}

	private void GoToIntroduction()
	{
		GetTree().ChangeSceneToFile("res://scenes/introduction.tscn");
	}

	private void SetCameraOnCurrentLevel()
	{
		var currentLevelId = PlayerInfoManager.Instance.Level;
		// Only direct children are checked, and the first matching indicator wins. If none
		// matches, the camera is not moved.
		foreach (Node child in _levelButtonContainer.GetChildren(false))
		{
			if (child is LevelIndicator levelIndicator)
			{
				if (levelIndicator.LevelId == currentLevelId)
				{
					_camera.SetPosition(levelIndicator.GlobalPosition);
					return;
				}
			}
		}
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{
	}

	private void OnNextMapButtonPressed()
	{
		GameManager.Instance.GotoScene("res://scenes/main_map_sewer.tscn");
	}

	private void OnPreviousMapButtonPressed()
	{
		GameManager.Instance.GotoScene("res://scenes/main_map.tscn");
	}

	private void OnLevelButtonPressed(int level)
	{
		GameManager.Instance.CurrentLevel = level;
		GameManager.Instance.GotoLevelWithLoading();
	}

	internal void TriggerPathAnimation(int levelId)
	{
		_triggeredPathAnimation = levelId;
	}

	public void IncrementAdminCounter()
	{
		_adminCounter++;
		// The counter never resets, so the seventh and every later call each set admin again.
		if (_adminCounter >= 7)
		{
			PlayerInfoManager.Instance.SetIsAdmin(true);
		}
	}
}
