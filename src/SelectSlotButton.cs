/*
 * Shows the icon of the weapon equipped at position ButtonIndex, using the weapon id as the sprite
 * frame, and hides the sprite while no parts of that weapon are collected.
 */
using System;
using System.Linq;
using Godot;

public partial class SelectSlotButton : Button
{
    private AnimatedSprite2D _sprite;

	[Export]
	public int ButtonIndex { get; set; }

	public override void _Ready()
	{
        _sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error sprite not found");
        UpdateIcon();
	}

    public void UpdateIcon()
    {
        int weaponId = PlayerInfoManager.Instance.WeaponsEquiped[ButtonIndex];

        WeaponData weaponData = PlayerInfoManager.Instance.ItemsData.FirstOrDefault(wd => wd.Id == weaponId);
        // A weapon id missing from ItemsData counts as zero parts, so its icon stays hidden.
        int partCollected = weaponData == null ? 0 : weaponData.PartCollected;

        if (partCollected == 0)
        {
            _sprite.Visible = false;
        }
        else
        {
            _sprite.Visible = true;
            // The weapon id doubles as the frame index, so the frame order must follow the weapon
            // ids.
            _sprite.Frame = weaponId;
        }
    }
}
