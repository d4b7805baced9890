/*
 * Runs the inventory screen, where the player inspects weapons, equips them into three slots and
 * upgrades them with collected parts. Handlers wired to the scene's buttons read and change the
 * shared PlayerInfoManager state, then refresh the slot, select-slot and inventory icons and play
 * AnimationPlayer clips to show or hide the weapon modal. Choosing a weapon fills the modal
 * through UpdateMainModal and records its id. Equipping goes from the equip button to the
 * slot-selection buttons, which write the stored id into the chosen slot and save. Forging spends
 * parts from the record of the weapon shown in the modal, raises its quality and redraws that
 * modal.
 */
using System;
using System.Linq;
using Godot;
using VerminSlayer2.service;

public partial class Inventory : Node2D
{
    private AnimationPlayer _animationPlayer;
    private Control _mainModal;
    private Button _equipButton;
    private Label _weaponDescriptionText;
    private AnimatedSprite2D _modalSpriteDisplay;
    /// <summary>
    /// Weapon id last chosen from the inventory grid, read later when a slot is picked; -1 until
    /// the first choice.
    /// </summary>
    private int _selectedButtonIndex = -1;
    private SlotButton _slotButton0;
    private SlotButton _slotButton1;
    private SlotButton _slotButton2;
    private SelectSlotButton _selectedSlot0;
    private SelectSlotButton _selectedSlot1;
    private SelectSlotButton _selectedSlot2;
    private AnimatedSprite2D _weaponTypeAnimatedSprite;

    private Label _weaponNameLabel;
    private Label _weaponDamageTypeLabel;
    private Label _weaponStatLabel;
    
    private Button _foundryButton;
    private Label _partNumberLabel;
    private Panel _blinkUpgradeButton;
    
    
    /// <summary>
    /// Resolves every node the handlers use, so these paths must match the scene tree layout;
    /// renaming or moving a node in the scene breaks the lookup here.
    /// </summary>
    public override void _Ready()
    {
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new System.ArgumentNullException("Error AnimationPlayer not found");
        _mainModal = GetNode<Control>("CanvasLayer/UI/MainModal") ?? throw new System.ArgumentNullException("Error PauseModal not found");
        _equipButton = GetNode<Button>("CanvasLayer/UI/MainModal/UpgradeMenu/EquipButton") ?? throw new System.ArgumentNullException("Error EquipButton not found");
        _modalSpriteDisplay = GetNode<AnimatedSprite2D>("CanvasLayer/UI/MainModal/UpgradeMenu/DisplayButton/AnimatedSprite2D") ?? throw new System.ArgumentNullException("Error ModalSpriteDisplay not found");
        // Field suffixes 0..2 map to scene nodes named 1..3, matching the equipped slot indexes
        // 0..2.
        _slotButton0 = GetNode<SlotButton>("CanvasLayer/UI/TextureRect2/GridContainer/SlotButton1") ?? throw new System.ArgumentNullException("Error SlotButton1 not found");
        _slotButton1 = GetNode<SlotButton>("CanvasLayer/UI/TextureRect2/GridContainer/SlotButton2") ?? throw new System.ArgumentNullException("Error SlotButton2 not found");
        _slotButton2 = GetNode<SlotButton>("CanvasLayer/UI/TextureRect2/GridContainer/SlotButton3") ?? throw new System.ArgumentNullException("Error SlotButton3 not found");
        _selectedSlot0 = GetNode<SelectSlotButton>("CanvasLayer/UI/MainModal/SelectSlotMenu/HBoxContainer/SelectSlotButton") ?? throw new System.ArgumentNullException("Error SelectSlotButton1 not found");
        _selectedSlot1 = GetNode<SelectSlotButton>("CanvasLayer/UI/MainModal/SelectSlotMenu/HBoxContainer/SelectSlotButton2") ?? throw new System.ArgumentNullException("Error SelectSlotButton1 not found");
        _selectedSlot2 = GetNode<SelectSlotButton>("CanvasLayer/UI/MainModal/SelectSlotMenu/HBoxContainer/SelectSlotButton3") ?? throw new System.ArgumentNullException("Error SelectSlotButton1 not found");
        _weaponTypeAnimatedSprite = GetNode<AnimatedSprite2D>("CanvasLayer/UI/MainModal/UpgradeMenu/DisplayButton/ElementAnimatedSprite") ?? throw new System.ArgumentNullException("Error WeaponTypeSprite not found");
        _weaponNameLabel = GetNode<Label>("CanvasLayer/UI/MainModal/UpgradeMenu/Panel/VBoxContainer/WeaponNameLabel") ?? throw new System.ArgumentNullException("Error WeaponNameLabel not found");
        _weaponDamageTypeLabel = GetNode<Label>("CanvasLayer/UI/MainModal/UpgradeMenu/Panel/VBoxContainer/DamageTypeLabel") ?? throw new System.ArgumentNullException("Error WeaponDamageTypeLabel not found");
        _weaponStatLabel = GetNode<Label>("CanvasLayer/UI/MainModal/UpgradeMenu/Panel/VBoxContainer/WeaponStatLabel") ?? throw new System.ArgumentNullException("Error WeaponStatLabel not found");
        _weaponDescriptionText = GetNode<Label>("CanvasLayer/UI/MainModal/UpgradeMenu/Panel/VBoxContainer/WeaponDescriptionLabel") ?? throw new System.ArgumentNullException("Error WeaponDescriptionText not found");
        _foundryButton = GetNode<Button>("CanvasLayer/UI/MainModal/UpgradeMenu/FoundryButton") ?? throw new System.ArgumentNullException("Error FoundryButton not found");
        _partNumberLabel = GetNode<Label>("CanvasLayer/UI/MainModal/UpgradeMenu/FoundryButton/PartNumberLabel") ?? throw new System.ArgumentNullException("Error PartNumberLabel not found");
        _blinkUpgradeButton = GetNode<Panel>("CanvasLayer/UI/MainModal/UpgradeMenu/FoundryButton/BlinkingShadowPanel") ?? throw new System.ArgumentException("Error BlinkingShadowPanel not found");
        _inventoryGridContainer = GetNode<GridContainer>("CanvasLayer/UI/TextureRect/GridContainer2") ?? throw new System.ArgumentNullException("Error GridContainer2 not found");
    }


    private void OnBackButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/main_map.tscn");
    }

    private void UpdateSlotButton()
    {
        _slotButton0.UpdateIcon();
        _slotButton1.UpdateIcon();
        _slotButton2.UpdateIcon();
    }

    private void UpdateSelectSlotButton()
    {
        _selectedSlot0.UpdateIcon();
        _selectedSlot1.UpdateIcon();
        _selectedSlot2.UpdateIcon();
    }
    
    
    
    
    
    
    /// <summary>
    /// Opens the modal for a grid weapon. The equip button stays hidden when the weapon already
    /// sits in a slot or is the insect net weapon, which cannot be assigned from here.
    /// </summary>
    private void OnInventoryButtonPressed(int buttonIndex)
    {
        _animationPlayer.Play("modal_show");
        bool showEquipButton = true;
        if (PlayerInfoManager.Instance.WeaponsEquiped.Contains(buttonIndex))
            showEquipButton = false;
        if (buttonIndex == PlayerInfoManager.InsectNetWeaponId)
            showEquipButton = false;
        // Stored for OnSelectedSlotButtonPressed, which assigns this id once the player picks a
        // slot.
        _selectedButtonIndex = buttonIndex;
        
        UpdateMainModal(buttonIndex, showEquipButton);
    }

    /// <summary>
    /// Id of the weapon currently shown in the modal; OnForgeButtonPressed upgrades this one.
    /// </summary>
    private int _mainModalItemId;
    private void UpdateMainModal(int itemIndex, bool showEquipButton = true)
    {
        _mainModalItemId = itemIndex;
        WeaponBase weaponBase = WeaponRepository.Instance.GetWeaponInstance(itemIndex);
        WeaponGenericData weaponGenericData = WeaponRepository.Instance.GetWeaponData(itemIndex);
        VSConstManager.Quality quality = (VSConstManager.Quality)weaponBase.Quality;
        string qualityTrad = "quality." + quality.ToString().ToLower();
        _weaponNameLabel.Text = TranslationManager.Tr($"weapon.{itemIndex}.name") + " [" + TranslationManager.Tr(qualityTrad) + "]";
        _weaponNameLabel.AddThemeColorOverride("font_color",  VSConstManager.QualityColors[quality]);
        _weaponDamageTypeLabel.Text = $"{TranslationManager.Tr("inventory.damage_type")} {weaponBase.DamageType}";
        // Cooldown and ammo are always listed; the blocks below append one line for each stat
        // interface the weapon implements.
        _weaponStatLabel.Text = $"{TranslationManager.Tr("inventory.cooldown")} {weaponBase.Cooldown:F1}s\n" +
                                $"{TranslationManager.Tr("inventory.ammo")} {weaponBase.Ammo}\n";
        IDamageable damageable = weaponBase as IDamageable;
        if(damageable != null)
        {
            _weaponStatLabel.Text += $"{TranslationManager.Tr("inventory.min_damage")} {weaponBase.MinDamage}  {TranslationManager.Tr("inventory.max_damage")} {weaponBase.MaxDamage}\n";
        }
        IRangeable rangeable = weaponBase as IRangeable;
        if (rangeable != null)
        {
            _weaponStatLabel.Text += $"{TranslationManager.Tr("inventory.range")} {rangeable.GetRange()}\n";
        }
        ISpeedable speedable = weaponBase as ISpeedable;
        if (speedable != null)
        {
            // Speed is read from the generic weapon data rather than the weapon node.
            _weaponStatLabel.Text += $"{TranslationManager.Tr("inventory.speed")} {weaponGenericData.Speed} \n";
        }
        ILifeTimeable lifeTimeable = weaponBase as ILifeTimeable;
        if(lifeTimeable != null)
        {
            _weaponStatLabel.Text += $"{TranslationManager.Tr("inventory.lifetime")} {lifeTimeable.GetLifeTime()}s\n";
        }
        
        _weaponDescriptionText.Text = TranslationManager.Tr($"weapon.{itemIndex}.description");
        int weaponPartCollected = PlayerInfoManager.Instance.ItemsData.First(wd => wd.Id == itemIndex).PartCollected;
        // Parts needed double with each quality step: quality 0 needs 2, quality 1 needs 4,
        // quality 2 needs 8.
        int requiredParts = (int)Math.Pow(2, weaponBase.Quality + 1);
        // The shown count is PartCollected minus one, so a stored 5 at quality 1 displays "4/4".
        _partNumberLabel.Text = $"{weaponPartCollected - 1}/{requiredParts}";

        // The foundry button is enabled only below Ultimate quality and when the shown count
        // reaches the requirement; with 5 stored at quality 1, 4 >= 4 enables it.
        if (weaponBase.Quality < (int)VSConstManager.Quality.Ultimate &&  weaponPartCollected - 1 >= requiredParts)
        {
            _blinkUpgradeButton.Show();
            _foundryButton.Disabled = false;
        }
        else
        {
            _blinkUpgradeButton.Hide();
            _foundryButton.Disabled = true;
        }
        
        // Sprite frames are indexed by weapon id, and the element sprite frames by the DamageType
        // value; Neutral has no icon and is hidden.
        _modalSpriteDisplay.Frame = itemIndex;
        if (weaponBase.DamageType == DamageManager.DamageType.Neutral)
            _weaponTypeAnimatedSprite.Hide();
        else
        {
            _weaponTypeAnimatedSprite.Show();
            _weaponTypeAnimatedSprite.Frame = (int)weaponBase.DamageType;
        }
        if(showEquipButton)
            _equipButton.Show();
        else
            _equipButton.Hide();
        
        // The weapon node was fetched only to read its stats, so it is queued for freeing once
        // everything above has used it.
        weaponBase.QueueFree();
    }



    private void OnCloseModalButtonPressed()
    {
        _animationPlayer.Play("modal_hide");
    }

    /// <summary>
    /// Shows the weapon already in the tapped equipped slot, so the equip button is hidden; this
    /// does not change _selectedButtonIndex.
    /// </summary>
    private void OnSlotButtonPressed(int buttonIndex)
    {
        int weapon = PlayerInfoManager.Instance.WeaponsEquiped[buttonIndex];
        UpdateMainModal(weapon, false);
        _animationPlayer.Play("modal_show");
    }
    private void OnSelectedSlotButtonPressed(int slotIndex)
    {
        // Guards the insect net the same way the equip button is hidden for it.
        if (_selectedButtonIndex == PlayerInfoManager.InsectNetWeaponId) return;
        WeaponData selectedWeaponData = PlayerInfoManager.Instance.GetItemDataByWeaponId(_selectedButtonIndex);
        // Overwrites whatever weapon held this slot, then refreshes both icon rows before saving.
        PlayerInfoManager.Instance.WeaponsEquiped[slotIndex] = selectedWeaponData.Id;
        UpdateSlotButton();
        UpdateSelectSlotButton();
        PlayerInfoManager.Instance.Save();
        _animationPlayer.Play("modal_hide");
        _animationPlayer.Play("RESET");
    }
    /// <summary>
    /// Only refreshes icons and plays the animation; the slot is written later when a select-slot
    /// button is pressed.
    /// </summary>
    private void OnEquipButtonPressed()
    {
        UpdateSelectSlotButton();
        UpdateSlotButton();
        _animationPlayer.Play("modal_up_down");
    }

    private void OnCloseButtonPressed()
    {
        _animationPlayer.Play("modal_hide");
    }

    /// <summary>
    /// Repeats the part check against the stored record before spending, using the same
    /// 2^(quality+1) rule and minus-one offset as the modal.
    /// </summary>
    private void OnForgeButtonPressed()
    {
        WeaponData weaponData = PlayerInfoManager.Instance.GetItemDataByWeaponId(_mainModalItemId);
        int requiredParts = (int)Math.Pow(2, weaponData.Quality + 1);
        if (weaponData.PartCollected - 1 >= requiredParts)
        {
            // With 5 parts at quality 1, 4 are spent, leaving 1 part at quality 2.
            weaponData.PartCollected -= requiredParts;
            weaponData.Quality += 1;
            PlayerInfoManager.Instance.Save();
            // The equip button is shown again only if the upgraded weapon is not in a slot.
            bool showEquipButton = !PlayerInfoManager.Instance.WeaponsEquiped.Contains(_mainModalItemId);
            UpdateMainModal(_mainModalItemId, showEquipButton);
            UpdateSlotButton();
            // Refreshes the grid icon because the quality change can alter it.
            UpdateInventoryButton(_mainModalItemId);
        }
        else
        {
            GD.Print("Not enough parts to upgrade");
        }
    }


    private GridContainer _inventoryGridContainer;
    private void UpdateInventoryButton(int weaponId)
    {
        // Grid buttons are named from 1, so weapon 0 maps to "InventoryButton1"; if no such node
        // exists, GetNodeOrNull returns null and nothing is refreshed.
        string inventoryNodePath = $"InventoryButton{weaponId + 1}";
        var inventoryButtonNode = _inventoryGridContainer.GetNodeOrNull<InventoryButton>(inventoryNodePath);
        inventoryButtonNode?.SetIcon();
    }

    private void OnUpGradeButtonPressed(int buttonIndex)
    {
        
    }
}
