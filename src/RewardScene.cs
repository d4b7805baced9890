/*
 * Grants and shows a weapon-part reward. _Ready unpauses, starts the winning music and calls Init
 * with GameManager's last reward ids; Init adds one part, equips it if a slot is free, saves, then
 * plays the reward animation. The animation's end loads the main map directly, while the button
 * loads it with the next level's path growing.
 */
using Godot;
using System;

public partial class RewardScene : Node2D
{
	private AnimatedSprite2D _animatedSprite2d;
	private AnimationPlayer _animationPlayer;
	private int _levelId;
	public override void _Ready()
	{
		GetTree().Paused = false;
		_animatedSprite2d = GetNode<AnimatedSprite2D>("CanvasLayer/Container/WeaponPartSPrite2D/AnimatedSprite2D")
		?? throw new Exception("Error animated sprite not set");

		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer")
		?? throw new Exception("Error animation player not set");

		AudioService.Instance.PlayMusic("res://assets/audio/winning_theme.mp3", true);

		Init(GameManager.Instance.GetLastRewardWeaponId(), GameManager.Instance.GetLastRewardLevelId());


	}

	public void Init(int rewardWeaponId, int levelId)
	{
		GetTree().Paused = false;
		
		_animatedSprite2d.Frame = rewardWeaponId;
		PlayerInfoManager.Instance.AddItemPart(rewardWeaponId, 1);
		EquipWeaponIfSlotAvailable(rewardWeaponId);
		PlayerInfoManager.Instance.Save();
		_animationPlayer.Play("reward_animation");
		_levelId = levelId;
	}

	private void EquipWeaponIfSlotAvailable(int weaponId)
	{
		if (weaponId == PlayerInfoManager.InsectNetWeaponId) return;

		var weaponsEquiped = PlayerInfoManager.Instance.WeaponsEquiped;
		
		// Slots are checked in order: an equal id means the weapon is already equipped, and a -1
		// marks an empty slot, which gets the weapon; if neither appears, nothing changes.
		for (int i = 0; i < weaponsEquiped.Length; ++i )
		{
			if (weaponsEquiped[i] == weaponId)
				return;

			if (weaponsEquiped[i] == -1)
			{
				weaponsEquiped[i] = weaponId;
				return;
			}
		}
	}

	public void OnAnimationFinished(StringName animName)
	{
		if (animName != "reward_animation") return;
		GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
	}

	public void OnBackToMainMapButtonPressed()
	{
		GameManager.Instance.LoadMainMapWithPathAnimation(_levelId+1);
	}
}
