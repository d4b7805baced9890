/*
 * Shows one weapon's icon, ammo count and a cooldown overlay on a button. On ready it resolves its
 * child nodes, records the mask's full height and picks the weapon: slot 0 always shows the insect
 * net, and other slots read WeaponsEquiped[ButtonId-1] and hide the button when that index is out
 * of range, holds -1 or has no weapon data. SetUpWeapon can later reassign the weapon and ammo,
 * UpdateCooldownMask resizes the mask, and GetWeaponId reports the current id.
 */
using System;
using Godot;

public partial class WeaponButton : TextureButton
{
    [Export] public int ButtonId { get; set; } = 1;

    private ColorRect _cooldownMask;
    private AnimatedSprite2D _weaponSprite;
    private float _initialCooldownMaskHeight = 0;
    private Label _ammo;

    private int _weaponId;

    public override void _Ready()
    {
        _weaponSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");

        if (_weaponSprite is null)
        {
            throw new Exception("AnimatedSprite2D node not found");
        }

        _cooldownMask = GetNode<ColorRect>("CooldownMask") ?? throw new Exception("CooldownMask node not found");

        _ammo = GetNode<Label>("Ammo") ?? throw new Exception("Ammo node not found");

        // Captured at full size so later cooldown percentages scale from it; UpdateCooldownMask
        // depends on this having run first.
        _initialCooldownMaskHeight = _cooldownMask.Size.Y;

        if (ButtonId == 0) {
            _weaponId = PlayerInfoManager.InsectNetWeaponId;
            _weaponSprite.Frame = PlayerInfoManager.InsectNetWeaponId;
            return;
        }

        // Slots are one-based here, so ButtonId 3 reads WeaponsEquiped[2].
        int buttonIndex = ButtonId-1;

        if (buttonIndex < 0 || buttonIndex >= PlayerInfoManager.Instance.WeaponsEquiped.Length) {
            Hide();
            return;
        }

        int cardId = PlayerInfoManager.Instance.WeaponsEquiped[buttonIndex];

        // -1 marks an empty equipped slot.
        if (cardId == -1) {
            Hide();
            return;
        }

        WeaponData weapon = PlayerInfoManager.Instance.GetWeaponDataByWeaponId(cardId);

        if (weapon is not null) {
            // The weapon's Id doubles as the sprite frame index.
            _weaponSprite.Frame = weapon.Id;
            _weaponId = weapon.Id;

        } else {
            Hide();
        }

    }

    public void UpdateCooldownMask(float cooldownPercent)
    {
        cooldownPercent = Mathf.Clamp(cooldownPercent, 0, 1);

        // Example: a height of 40 at 0.25 gives 10, and with a parent height of 40 the Y position
        // becomes 30, so the mask fills the bottom quarter.
        float newHeight = _initialCooldownMaskHeight * cooldownPercent;

        _cooldownMask.Size = new Vector2(_cooldownMask.Size.X, newHeight);
        _cooldownMask.Position = new Vector2(_cooldownMask.Position.X, _cooldownMask.GetParent<Control>().Size.Y - newHeight);

    }

    public void SetUpWeapon(int weaponId, int ammoCount) {
        _weaponId = weaponId;

        WeaponData weaponData = PlayerInfoManager.Instance.GetWeaponDataByWeaponId(weaponId);

        // The id is already stored, so GetWeaponId returns it even when the button is hidden.
        if (weaponData == null) {
            Hide();
            return;
        } 

        _weaponSprite.Frame = weaponData.Id;
        UpdateAmmo(ammoCount);
        Show();
    }

    public int GetWeaponId() {
        return _weaponId;
    }


    public void UpdateAmmo(int ammoCount) {
        _ammo.Text = ammoCount.ToString();
    }

}
