/*
 * Shows one row of weapon statistics: the icon, total damage and share of damage. It caches three
 * child nodes on ready, and UpdateWeaponStatisticLine fills them, so it must be called after
 * _Ready.
 */
using Godot;

public partial class WeaponStatisticLineContainer : HBoxContainer
{
    private Label _weaponDamageLabel;
    private AnimatedSprite2D _weaponIcon;
    private Label _perecentLabel;

    public override void _Ready()
    {
        _weaponDamageLabel = GetNode<Label>("DamagesLabel") ?? throw new System.NullReferenceException("Label not found at 'Label'");
        _perecentLabel = GetNode<Label>("PercentLabel") ?? throw new System.NullReferenceException("Label not found at 'PercentLabel'");
        _weaponIcon = GetNode<AnimatedSprite2D>("Control/AnimatedSprite2D") ?? throw new System.NullReferenceException("AnimatedSprite2D not found at 'Control/AnimatedSprite2D'");
    }
    

    public void UpdateWeaponStatisticLine(int iconId, int weaponDamages, float percentDamages) {
        _weaponDamageLabel.Text = weaponDamages.ToString();
        // iconId is used directly as the sprite frame index.
        _weaponIcon.Frame = iconId;
        // "F1" rounds to one decimal in the current culture, so 12.345 displays as "12.3%".
        _perecentLabel.Text = percentDamages.ToString("F1") + "%";
    }
}
