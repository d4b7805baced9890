/*
 * Shows one shop slot for the weapon whose id is WeaponId, with the slot's appearance set from
 * WeaponRepository and PlayerInfoManager. UpdateDisplay hides and disables slots past the weapon
 * count and disables locked weapons. An enabled slot emits PressedShopButton with its cost and id
 * for the shop to handle.
 */
using Godot;
using System;

public partial class ShopItemButton : Button
{
    [Export]
    public int WeaponId = 0;
    /// <summary>
    /// Every weapon costs the same 500 coins.
    /// </summary>
    public int Cost { get => 500; }

    private AnimatedSprite2D _weaponAnimatedSprite;
    private Sprite2D _lockSprite;
    private Label _priceLabel;
    private AnimationPlayer _animationPlayer;
    [Signal]
    public delegate void PressedShopButtonEventHandler(int cost, int weaponId);
    

    public override void _Ready()
    {
        _weaponAnimatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new NullReferenceException("WeaponAnimatedSprite node not found");
        _lockSprite = GetNode<Sprite2D>("LockedSprite2D") ?? throw new NullReferenceException("LockSprite node not found");
        _priceLabel = GetNode<Label>("HBoxContainer/PriceLabel") ?? throw new NullReferenceException("PriceLabel node not found");
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new NullReferenceException("AnimationPlayer node not found");

        UpdateDisplay();
    }
    public void UpdateDisplay()
    {
        // Sprite frames are indexed by weapon id, and the frame is set before the range check,
        // even for slots that end up hidden.
        _weaponAnimatedSprite.Frame = WeaponId;

        if (WeaponId >= WeaponRepository.Instance.GetWeaponCount())
        {
            Visible = false;
            Disabled = true;
            return;
        }

        Visible = true;
        Disabled = false;
        _priceLabel.Text = Cost.ToString();

        if (PlayerInfoManager.Instance.IsWeaponUnlocked(WeaponId))
        {
            _lockSprite.Visible = false;
            Disabled = false;
        }
        else
        {
            _lockSprite.Visible = true;
            Disabled = true;
        }
    }

    public void OnPressed()
    {
        EmitSignal(SignalName.PressedShopButton, Cost, WeaponId);
    }

    public void PlayBoughtAnimation()
    {
        _animationPlayer.Play("bought");
    }
}
