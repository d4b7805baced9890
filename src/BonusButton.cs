/*
 * Shows one bonus choice as a button: a sprite frame picks the icon, the label shows the
 * translated bonus name, and the public BonusType field records which bonus the button stands for.
 */
using Godot;
using System;

public partial class BonusButton : Button
{
    private AnimatedSprite2D _bonusSprite;
    private Label _bonusLabel;

    public BonusManager.BonusType BonusType;

    public override void _Ready()
    {
        _bonusSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D")
                                 ?? throw new ArgumentNullException("Error: BonusSprite not found");
        _bonusLabel = GetNode<Label>("BonusLabel")
                                 ?? throw new ArgumentNullException("Error: BonusLabel not found");
    }

    /// <summary>
    /// Needs _Ready to have run first, since it writes to the sprite and label found there.
    /// </summary>
    public void SetUpBonus(int bonusSpriteId, BonusManager.BonusType bonusType)
    {
        _bonusSprite.Frame = bonusSpriteId;
        BonusType = bonusType;

        _bonusLabel.Text = GetBonusName(bonusType);
    }

    private string GetBonusName(BonusManager.BonusType bonusType)
    {
        // A bonus type without a listed key falls back to its enum name, which is then used as the
        // translation key.
        var key = bonusType switch
        {
            BonusManager.BonusType.AmmoX2 => "bonus.ammo_x2",
            BonusManager.BonusType.SpeedX2 => "bonus.speed_x2",
            BonusManager.BonusType.AerialDrop => "bonus.aerial_drop",
            BonusManager.BonusType.DamageX2 => "bonus.damage_x2",
            BonusManager.BonusType.RangeX2 => "bonus.range_x2",
            BonusManager.BonusType.LifeTimeX2 => "bonus.lifetime_x2",
            BonusManager.BonusType.HpPlus => "bonus.hp_plus",
            _ => bonusType.ToString()
        };

        return TranslationManager.Tr(key);
    }
}
