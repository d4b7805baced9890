/*
 * Shows one inventory item as a button. It is hidden and disabled until a part of the item whose
 * Id equals ButtonIndex is collected. Otherwise it shows the item's icon, plus a blinking shadow
 * once enough parts are gathered.
 */
using Godot;
using System;

public partial class InventoryButton : Button {
	
	private AnimatedSprite2D _sprite;
	private Panel _blinkingPanel;
	private AnimationPlayer _animationPlayer;
	
	[Export] public int ButtonIndex;

	public override void _Ready()
	{
		_sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") 
		          ?? throw new NullReferenceException("AnimatedSprite2D not found");
		_blinkingPanel = GetNode<Panel>("BlinkingShadowPanel") 
		                 ?? throw new NullReferenceException("BlinkingPanel not found");
		_animationPlayer = GetNode<AnimationPlayer>("BlinkingShadowPanel/AnimationPlayer") 
		                  ?? throw new NullReferenceException("AnimationPlayer not found");
		
		SetIcon();
	}

	public void SetIcon()
	{
		int partCollected = PlayerInfoManager.Instance.ItemsData.Exists(i => i.Id == ButtonIndex)
			? PlayerInfoManager.Instance.ItemsData.Find(i => i.Id == ButtonIndex).PartCollected
			: 0;

		if (partCollected == 0)
		{
			_sprite.Visible = false;
			Disabled = true;
			_blinkingPanel.Hide();
		}
		else
		{
			// The frame index is the button index, so sprite frames follow item ids.
			_sprite.Frame = ButtonIndex;
			UpdateBlinkingPanel();
		}
	}

	private void UpdateBlinkingPanel()
	{
		WeaponData weaponData = PlayerInfoManager.Instance.ItemsData.Find(i => i.Id == ButtonIndex);
		
		if (weaponData == null)
		{
			_blinkingPanel.Hide();
			return;
		}

		// Items at Ultimate quality or above never blink.
		if (weaponData.Quality >= (int)VSConstManager.Quality.Ultimate)
		{
			_blinkingPanel.Hide();
			return;
		}

		WeaponBase weaponInstance = WeaponRepository.Instance.GetWeaponInstance(ButtonIndex);
		// Quality 1 gives 2^2 = 4, so the panel blinks from 5 collected parts.
		int maxPart = (int)Math.Pow(2, weaponInstance.Quality + 1);
		// The instance only supplies Quality and is queued for freeing straight after.
		weaponInstance.QueueFree();

		if (weaponData.PartCollected - 1 >= maxPart)
		{
			_blinkingPanel.Show();
			_animationPlayer.Play("blink");
		}
		else
		{
			_blinkingPanel.Hide();
		}
	}

}
