/*
 * Shows the icon of the weapon equipped in slot ButtonIndex, read from PlayerInfoManager on ready
 * or whenever UpdateIcon is called again.
 */
using Godot;
using System;
using System.Linq;

public partial class SlotButton : Button
{
    [Export]
    public int ButtonIndex { get; set; }

    private AnimatedSprite2D _sprite;

    public override void _Ready()
    {
        _sprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new ArgumentNullException("Error sprite not found");

        UpdateIcon();
    }

    public void UpdateIcon()
    {
        var weaponId = PlayerInfoManager.Instance.WeaponsEquiped[ButtonIndex];

        var weaponData = PlayerInfoManager.Instance.ItemsData.FirstOrDefault(wd => wd.Id == weaponId);

        // A weapon missing from ItemsData counts as zero parts, which hides the icon and disables
        // the slot just as an uncollected weapon does.
        var weaponPartCount = weaponData == null ? 0 : weaponData.PartCollected;

        if(weaponPartCount == 0)
        {
            _sprite.Visible = false;
            Disabled = true;
            return;
        }

        _sprite.Visible = true;
        Disabled = false;

       _sprite.Frame = weaponId;


    }
}
