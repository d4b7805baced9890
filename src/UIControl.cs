/*
 * Runs the in-game HUD and its modal windows. _Ready looks up every child widget and the managers
 * under /root/Level, so it must run before any other member is called. Button handlers pass player
 * choices on: weapon slots go to the weapon manager, bonus picks go to the bonus manager, and
 * camera actions leave as signals. Modals pause the scene tree through SetPause and StopPause
 * while the AnimationPlayer plays one animation and queues the next. At the end of a game, two
 * counters and the shared _remainingCounterToInterupt field decide when the reward scene loads.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class UIControl : Control
{
	/// <summary>
	/// The zoom and go-to-enemy signals carry no arguments and are emitted only by the matching
	/// button handlers below.
	/// </summary>
	[Signal]
	public delegate void ZoomInEventHandler();
	[Signal]
	public delegate void ZoomOutEventHandler();
	[Signal]
	public delegate void GoToEnemyPressedEventHandler();

	/// <summary>
	/// Modal transitions are two-step: Play starts the first animation and Queue chains the second,
	/// so opening and closing each name a pair.
	/// </summary>
	private AnimationPlayer _animationPlayer;

	private WaveBar _waveBar;
	private HpBar _hpBar;
	private WeaponButton _weaponButton1;
	private WeaponButton _weaponButton2;
	private WeaponButton _weaponButton3;
	private WeaponButton _weaponButton4;
	private Control _pauseMenu;
	private Control _endGameMenu;
	private UICounter _diamondCounter;
	private UICounter _coinsCounter;
	private Label _waveCounter;
	private UICounter _killsCounter;
	private Sprite2D _winTitle;
	private Sprite2D _gameOverTitle;

	private WeaponManager _weaponManager;
	private MobManager _mobManager;
	private LevelManager _levelManager;
	private BonusManager _bonusManager;


	private Control _waveLabelControl;
	private Timer _nextWaveTimer;
	private Label _coinCountLabel;
	
	private Button _backToMenuButton;
	private Button _getRewardButton;
	/// <summary>
	/// Countdown in seconds that limits the next-wave label refresh to about every 0.1 s.
	/// </summary>
	private double _processTick;

	TextureButton _modalCloseButton;

	BonusButton _bonusButton1;
	BonusButton _bonusButton2;

	/// <summary>
	/// Set to 2 by InteruptCounters and lowered once per CounterInterupted callback; the reward
	/// scene loads on the callback that finds it at 0, so three callbacks are needed after a reset
	/// (2→1, 1→0, then at 0).
	/// </summary>
	private int _remainingCounterToInterupt;

	public override void _Ready()
	{
		// Widgets are found by paths relative to this control, but the managers use absolute
		// paths, so the HUD only works under a root node named Level.
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new Exception("AnimationPlayer not found");
		_waveBar = GetNode<WaveBar>("WaveBar") ?? throw new Exception("WaveBar not found");
		_hpBar = GetNode<HpBar>("HpBar") ?? throw new Exception("HpBar not found");
		_weaponButton1 = GetNode<WeaponButton>("WeaponButton1") ?? throw new Exception("WeaponButton1 not found");
		_weaponButton2 = GetNode<WeaponButton>("WeaponButton2") ?? throw new Exception("WeaponButton2 not found");
		_weaponButton3 = GetNode<WeaponButton>("WeaponButton3") ?? throw new Exception("WeaponButton3 not found");
		_weaponButton4 = GetNode<WeaponButton>("WeaponButton4") ?? throw new Exception("WeaponButton4 not found");
		_pauseMenu = GetNode<Control>("PauseModal/PauseMenu") ?? throw new Exception("PauseMenu not found");
		_endGameMenu = GetNode<Control>("PauseModal/EndGameMenu") ?? throw new Exception("EndGameMenu not found");
		_coinsCounter = GetNode<UICounter>("PauseModal/EndGameMenu/CoinsCounter") ?? throw new Exception("CoinsCounter not found");
		_waveCounter = GetNode<Label>("PauseModal/EndGameMenu/WaveCounter") ?? throw new Exception("WaveCounter not found");
		_killsCounter = GetNode<UICounter>("PauseModal/EndGameMenu/KillsCounter") ?? throw new Exception("KillsCounter not found");
		_winTitle = GetNode<Sprite2D>("PauseModal/EndGameMenu/WinningSprite2D") ?? throw new Exception("WinGameTitle not found");
		_gameOverTitle = GetNode<Sprite2D>("PauseModal/EndGameMenu/LoosingSprite2D") ?? throw new Exception("GameOverTitle not found");

		_weaponManager = GetNode<WeaponManager>("/root/Level/WeaponManager") ?? throw new Exception("WeaponManager not found");
		_mobManager = GetNode<MobManager>("/root/Level/MobManager") ?? throw new NullReferenceException("MobManager node not found at '/root/Level/MobManager'.");
		_levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("LevelManager not found");

		_bonusButton1 = GetNode<BonusButton>("BonusModal/BonusButton1") ?? throw new Exception("BonusButton1 not found");
		_bonusButton2 = GetNode<BonusButton>("BonusModal/BonusButton2") ?? throw new Exception("BonusButton2 not found");

		// Each bonus button is wired here in code to its own handler, which reads that button's
		// BonusType.
		_bonusButton1.Connect(Godot.BaseButton.SignalName.Pressed, Callable.From(OnBonusButton1Pressed));
		_bonusButton2.Connect(Godot.BaseButton.SignalName.Pressed, Callable.From(OnBonusButton2Pressed));
		
		_bonusManager = GetNode<BonusManager>("/root/Level/BonusManager") ?? throw new Exception("BonusManager not found");

		_waveLabelControl = GetNode<Control>("WaveLabelControl") ?? throw new Exception("WaveLabelControl not found");
		_nextWaveTimer = GetNode<Timer>("WaveLabelControl/NextWaveTimer") ?? throw new Exception("NextWaveTimer not found");
		_coinCountLabel = GetNode<Label>("CoinPanel/CoinCountLabel") ?? throw new Exception("CoinCountLabel not found");
		
		_backToMenuButton = GetNode<Button>("PauseModal/EndGameMenu/BackToMenu") ?? throw new Exception("BackToMenu button not found");
		_getRewardButton = GetNode<Button>("PauseModal/EndGameMenu/GetRewardButton") ?? throw new Exception("GoToRewardButton button not found");
		
		// The first next-wave label refresh comes 0.1 s after the label is shown.
		_processTick = 0.1;

		_modalCloseButton = GetNode<TextureButton>("PauseModal/CloseButton") ?? throw new Exception("CloseButton not found");

		// The wave label starts hidden and its timer stopped until ShowNextWaveTimer is called.
		HideNextWaveTimer();
	}

	/// <summary>
	/// Switches to the navigation cursor before pausing; _UnhandledInput checks this paused flag to
	/// drop shortcuts while a modal is open.
	/// </summary>
	private void SetPause()
	{
		CursorManager.Instance.SetNavigationCursor();
		GetTree().Paused = true;
	}

	private void StopPause()
	{
		GetTree().Paused = false;
	}

	/// <summary>
	/// Applies the bonus that PromptBonus stored on this button, slides the bonus modal back up,
	/// fades the layout out and resumes the game.
	/// </summary>
	private void OnBonusButton2Pressed()
	{
		_bonusManager.ApplyBonus(_bonusButton2.BonusType);

		_animationPlayer.Play("bonus_modal_get_up");
		_animationPlayer.Queue("pause_menu_layout_fade_out");
		StopPause();
	}
	
	private void OnBonusButton1Pressed()
	{
		_bonusManager.ApplyBonus(_bonusButton1.BonusType);

		_animationPlayer.Play("bonus_modal_get_up");
		_animationPlayer.Queue("pause_menu_layout_fade_out");
		StopPause();
	}

	/// <summary>
	/// With frames of about 0.016 s, the tick reaches zero on the seventh frame (0.1 − 7×0.016 &lt;
	/// 0). Resetting to 0.1 instead of adding drops the leftover time.
	/// </summary>
	public override void _Process(double delta)
	{
		// Check if _waveLabelControl is visible
		if (_waveLabelControl.Visible)
		{
			_processTick -= delta;
			if (_processTick <= 0)
			{
				_processTick = 0.1;
				UpdateNextWaveTimer();
			}
		}
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		// Weapon shortcuts are ignored while any modal has paused the tree.
		if (GetTree().Paused) return;

		// On Android no shortcut is handled, so the event is left to other nodes.
		if (OS.GetName() == "Android")
		{
		}
		else if (@event.IsActionPressed("select_weapon_insect_net"))
		{
			// Action to slot mapping: insect net is slot 0, and select_weapon_1 to _3 map to slots
			// 1 to 3.
			OnWeaponButtonPressed(0);
			// Marking the event handled stops it from reaching other _UnhandledInput receivers.
			GetViewport().SetInputAsHandled();
		}
		else if (@event.IsActionPressed("select_weapon_1"))
		{
			OnWeaponButtonPressed(1);
			GetViewport().SetInputAsHandled();
		}
		else if (@event.IsActionPressed("select_weapon_2"))
		{
			OnWeaponButtonPressed(2);
			GetViewport().SetInputAsHandled();
		}
		else if (@event.IsActionPressed("select_weapon_3"))
		{
			OnWeaponButtonPressed(3);
			GetViewport().SetInputAsHandled();
		}
	}

	private void OnZoomInButtonPressed()
	{
		EmitSignal(SignalName.ZoomIn);
	}

	private void OnZoomOutButtonPressed()
	{
		EmitSignal(SignalName.ZoomOut);
	}

	private void OnGoToEnemyButtonPressed()
	{
		EmitSignal(SignalName.GoToEnemyPressed);
	}

	/// <summary>
	/// Toggles by reading the current mute state; throws if the AudioService singleton has not been
	/// set.
	/// </summary>
	private void OnMuteMusicButtonPressed()
	{
		if (AudioService.Instance == null) throw new NullReferenceException("AudioService.Instance is null");
		bool isMuted  = AudioService.Instance.IsMusicMuted();
		AudioService.Instance.SetMusicMuted(!isMuted);
	}

	private void OnMuteVfxButtonPressed()
	{
		if (AudioService.Instance == null) throw new NullReferenceException("AudioService.Instance is null");
		bool isMuted  = AudioService.Instance.IsVfxMuted();
		AudioService.Instance.SetVfxMuted(!isMuted);
	}

	/// <summary>
	/// Pauses first, then fades in the layout and drops the pause menu, the mirror of
	/// OnCloseButtonPressed.
	/// </summary>
	private void OnPauseButtonPressed()
	{
		SetPause();
		_animationPlayer.Play("pause_menu_layout_fade_in");
		_animationPlayer.Queue("pause_menu_get_down");
	}

	private void OnCloseButtonPressed()
	{
		_animationPlayer.Play("pause_menu_layout_fade_out");
		_animationPlayer.Queue("pause_menu_get_up");
		StopPause();
	}

	/// <summary>
	/// Reselecting the active slot does nothing. Otherwise only the button of the new slot is
	/// disabled, so it can't be pressed again. For example, slot 2 disables only _weaponButton3,
	/// and a slot outside 0–3 leaves all four enabled.
	/// </summary>
	private void OnWeaponButtonPressed(int buttonSlot)
	{
		if (_weaponManager.GetCurrentWeaponSlot() == buttonSlot) return;

		_weaponManager.SetWeapon(buttonSlot);

		_weaponButton1.Disabled = buttonSlot == 0;
		_weaponButton2.Disabled = buttonSlot == 1;
		_weaponButton3.Disabled = buttonSlot == 2;
		_weaponButton4.Disabled = buttonSlot == 3;
	}

	public void UpdateCoinCount(int coinCount)
	{
		_coinCountLabel.Text = coinCount.ToString();
	}

	/// <summary>
	/// Sets the counters to interrupted and unpauses before switching to the main map, then clears
	/// the game statistics.
	/// </summary>
	private void OnQuitButtonPressed()
	{
		InteruptCounters();
		StopPause();
		GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
		GameStatManager.Instance.Reset();
    }

	private void OnRestartButtonPressed()
	{
		GameManager.Instance.GotoLevelWithLoading();
	}

	public void UpdateWaveBar(int wave, int totalWaves)
	{
		_waveBar.UpdateWaveLabel(wave, totalWaves);
	}

	/// <summary>
	/// Loss screen: shows the game-over title and the back-to-menu button at once, and never shows
	/// the reward button. DisplayEndGame does the pausing.
	/// </summary>
	public void DisplayGameOver(int diamonds, int coins, int waves, int totalWaves, int kills)
	{
		_pauseMenu.Hide();
		_endGameMenu.Show();
		_winTitle.Hide();
		_gameOverTitle.Show();
		DisplayEndGame(diamonds, coins, waves, totalWaves, kills);
		_backToMenuButton.Show();
		_getRewardButton.Hide();
	}

	/// <summary>
	/// Win screen: the back button stays hidden here until OnEndGameDisplayCounterFinished chooses
	/// between it and the reward button.
	/// </summary>
	public void DisplaySuccessGame(int diamonds, int coins, int waves, int totalWaves, int kills)
	{
		SetPause();
		_pauseMenu.Hide();
		_endGameMenu.Show();
		_animationPlayer.Play("pause_menu_layout_fade_in");
		_animationPlayer.Queue("pause_menu_get_down");
		_winTitle.Show();
		_gameOverTitle.Hide();
		DisplayEndGame(diamonds, coins, waves, totalWaves, kills);
		_backToMenuButton.Hide();
	}

	/// <summary>
	/// After counting ends, the reward button appears only the first time this level is finished;
	/// otherwise back-to-menu appears.
	/// </summary>
	private void OnEndGameDisplayCounterFinished()
	{
		if (_levelManager.IsFirstTimeFinishingLevel())
		{
			_getRewardButton.Show();
		}
		else
		{
			_backToMenuButton.Show();
		}
	}

	/// <summary>
	/// If both counters have already reached their targets, the reward scene loads at once.
	/// InteruptCounters still runs afterwards in either case.
	/// </summary>
	private void OnGetRewardButtonPressed()
	{
		if (_killsCounter.HasReachedTarget() && _coinsCounter.HasReachedTarget())
		{
			GoToRewardScene();
		}
		InteruptCounters();
	}

	/// <summary>
	/// Counts interrupt callbacks down through _remainingCounterToInterupt and leaves for the
	/// reward scene when it is already 0.
	/// </summary>
	private void OnUICounterInterupted()
	{
		if (_remainingCounterToInterupt == 0)
		{
			GoToRewardScene();
		}
		else
		{
			_remainingCounterToInterupt--;
		}
	}

	/// <summary>
	/// Unpauses and resets statistics before loading, passing the level's reward weapon id and
	/// level.
	/// </summary>
	private void GoToRewardScene()
	{
		StopPause();
		GameStatManager.Instance.Reset();

		GameManager.Instance.LoadRewardScene(_levelManager.GetRewardWeaponId(), _levelManager.GetLevel());
	}

	/// <summary>
	/// Gives the counters Target values, which HasReachedTarget later checks. The wave label reads,
	/// for example, "3/10" for waves 3 and totalWaves 10. The close button is hidden so the end
	/// menu can't be dismissed. The diamonds argument is not shown anywhere.
	/// </summary>
	private void DisplayEndGame(int diamonds, int coins, int waves, int totalWaves, int kills)
	{
		SetPause();
		_coinsCounter.Target = coins;
		_waveCounter.Text = waves.ToString() + "/" + totalWaves.ToString();
		_killsCounter.Target = kills;
		_animationPlayer.Play("pause_menu_layout_fade_in");
		_animationPlayer.Queue("pause_menu_get_down");
		_modalCloseButton.Hide();
	}

	/// <summary>
	/// Sets both counters to interrupted, but the callback is connected only to the coins counter's
	/// CounterInterupted signal. Any result other than Error.Ok from Connect throws.
	/// </summary>
	private void InteruptCounters()
	{
		_remainingCounterToInterupt = 2;
		_coinsCounter.IsInterupted = true;
		_killsCounter.IsInterupted = true;
		var error = _coinsCounter.Connect(UICounter.SignalName.CounterInterupted, Callable.From(OnUICounterInterupted));
		if (error != Error.Ok)
		{
			throw new Exception("Error connecting to coins counter interupted signal: " + error.ToString());
		}
	}

	/// <summary>
	/// Switches the shared modal back to the pause menu, hiding the end-game menu and both titles.
	/// </summary>
	public void DisplayOptions()
	{
		_endGameMenu.Hide();
		_winTitle.Hide();
		_gameOverTitle.Hide();
		_pauseMenu.Show();
	}

	/// <summary>
	/// Button index 0–3 maps to _weaponButton1–4; any other index is silently ignored.
	/// </summary>
	internal void UpdateCooldownMask(int buttonIndex, float cooldownPercent)
	{
		switch (buttonIndex)
		{
			case 0:
				_weaponButton1.UpdateCooldownMask(cooldownPercent);
				break;
			case 1:
				_weaponButton2.UpdateCooldownMask(cooldownPercent);
				break;
			case 2:
				_weaponButton3.UpdateCooldownMask(cooldownPercent);
				break;
			case 3:
				_weaponButton4.UpdateCooldownMask(cooldownPercent);
				break;
		}
	}

	/// <summary>
	/// Uses the same index mapping as UpdateCooldownMask, and any other index is ignored.
	/// </summary>
	public void UpdateAmmo(int buttonIndex, int ammo)
	{
		switch (buttonIndex)
		{
			case 0:
				_weaponButton1.UpdateAmmo(ammo);
				break;
			case 1:
				_weaponButton2.UpdateAmmo(ammo);
				break;
			case 2:
				_weaponButton3.UpdateAmmo(ammo);
				break;
			case 3:
				_weaponButton4.UpdateAmmo(ammo);
				break;
		}
	}

	/// <summary>
	/// Searches only direct WeaponButton children and returns the matched id, so the result is
	/// either the argument itself or null.
	/// </summary>
	public int? GetButtonById(int buttonId)
	{
		// Try to find the button with this id
		var buttons = GetChildren().OfType<WeaponButton>();
		foreach (var button in buttons)
			if (button.ButtonId == buttonId)
				return button.ButtonId;
		return null;
	}

	public void UpdateHpMinusDot(int hp, int dot)
	{
		_hpBar.UpdateHpMinusDot(hp, dot);
	}

	public void UpdateFullHp(int hp, int dot)
	{
		_hpBar.UpdateFullHp(hp, dot);
    }

	/// <summary>
	/// Pauses, slides the bonus modal down and loads both choices. OnBonusButton1Pressed or
	/// OnBonusButton2Pressed later resolves the pick and unpauses.
	/// </summary>
	public void PromptBonus(int bonusSpriteId1, int bonusSpriteId2, BonusManager.BonusType bonusType1, BonusManager.BonusType bonusType2)
	{
		SetPause();
		_animationPlayer.Play("pause_menu_layout_fade_in");
		_animationPlayer.Queue("bonus_modal_get_down");
		_bonusButton1.SetUpBonus(bonusSpriteId1, bonusType1);
		_bonusButton2.SetUpBonus(bonusSpriteId2, bonusType2);
	}

	/// <summary>
	/// timeLeft is in seconds; showing the control turns on the throttled refresh in _Process.
	/// </summary>
	internal void ShowNextWaveTimer(double timeLeft)
	{
        _waveLabelControl.Show();
		_nextWaveTimer.Start(timeLeft);
    }

	internal void HideNextWaveTimer()
	{
		_waveLabelControl.Hide();
		_nextWaveTimer.Stop();
	}

	/// <summary>
	/// Looks up the label on every call. Rounding up shows whole seconds, so 2.3 s left displays
	/// "3".
	/// </summary>
	internal void UpdateNextWaveTimer()
	{
		Label nextWaveLabel = GetNode<Label>("WaveLabelControl/HBoxContainer/NextWaveLabel") ?? throw new ArgumentNullException();
		nextWaveLabel.Text = Math.Ceiling(_nextWaveTimer.TimeLeft).ToString();
    }

    /// <summary>
    /// Starts the check at this HUD root, so any visible control that stops the mouse under the
    /// point counts.
    /// </summary>
    public bool IsMouseOverUI(Vector2 globalPosition)
    {
        // Check if the current control or any of its children are visible and overlapping with the global position
        return IsPointOverControl(this, globalPosition);
    }

    /// <summary>
    /// Depth-first test. A control that is hidden or set to Ignore cuts off its whole subtree, and
    /// children are checked only when the point is inside the parent's rect. A container set to
    /// Pass counts only through a child: a Stop button under the point gives true, while the bare
    /// container gives false.
    /// </summary>
    private bool IsPointOverControl(Control control, Vector2 globalPosition)
    {
        // Skip controls that are not visible or have MouseFilter set to Ignore
        if (!control.Visible || control.MouseFilter == Control.MouseFilterEnum.Ignore)
            return false;

        // Check if the control's global rectangle contains the global position
        Rect2 rect = control.GetGlobalRect();
        if (!rect.HasPoint(globalPosition))
            return false;

        // Recursively check all child controls
        foreach (var child in control.GetChildren())
        {
            if (child is Control childControl)
            {
                if (IsPointOverControl(childControl, globalPosition))
                {
                    return true; // If any child is visible and overlapping, return true
                }
            }
        }

        // If this control is visible, overlapping and stops the mouse, return true
        return control.MouseFilter == Control.MouseFilterEnum.Stop;
    }

}
