/*
 * Builds the main map overlay: it looks up four blinking highlight panels, each with its own
 * animation player, plus a fade animation player and an admin button. It then plays the "fade_in"
 * animation and sets each highlight once from the current player state. That state is read from
 * PlayerInfoManager and EquipmentManager. A highlight is shown and set blinking when its screen
 * has something to act on, and hidden otherwise. The button handlers each leave the map by loading
 * another scene.
 */
using Godot;
using System.Linq;

public partial class MainMapUserInterface : CanvasLayer
{
    /// <summary>
    /// The coin threshold for the shop highlight: 499 coins keeps it hidden and 500 shows it.
    /// </summary>
    private const int ShopItemCost = 500;
    /// <summary>
    /// Each highlight is a Panel with its own AnimationPlayer child, found under the matching
    /// button in _Ready.
    /// </summary>
    private Panel _laboratoryBlinkPanel;
    private AnimationPlayer _laboratoryAnimPlayer;
    private Panel _equipmentBlinkPanel;
    private AnimationPlayer _equipmentAnimPlayer;
    private Panel _shopBlinkPanel;
    private AnimationPlayer _shopAnimPlayer;
    private Panel _inventoryBlinkPanel;
    private AnimationPlayer _inventoryAnimPlayer;
    /// <summary>
    /// Scene-level player, used here only for the "fade_in" animation.
    /// </summary>
    private AnimationPlayer _animationPlayer;
    private Button _adminButton;

    /// <summary>
    /// Every lookup must come before the update calls, since those dereference the fields without
    /// null checks.
    /// </summary>
    public override void _Ready()
    {
        // Récupération des nœuds clés de la scène
        _laboratoryBlinkPanel = GetNode<Panel>("VBoxContainer/VermineCodexButton/BlinkingShadowPanel") ?? throw new System.NullReferenceException("BlinkingShadowPanel not found at 'VBoxContainer/VermineCodexButton/BlinkingShadowPanel'");
        // If a lookup yields null, the ?? throws with the missing path, so a wrong path stops
        // _Ready before any field is used.
        _laboratoryAnimPlayer = GetNode<AnimationPlayer>("VBoxContainer/VermineCodexButton/BlinkingShadowPanel/AnimationPlayer") ?? throw new System.NullReferenceException("AnimationPlayer not found at 'VBoxContainer/VermineCodexButton/BlinkingShadowPanel/AnimationPlayer'");
        _equipmentBlinkPanel = GetNode<Panel>("VBoxContainer/EquipmentButton/BlinkingShadowPanel") ?? throw new System.NullReferenceException("BlinkingShadowPanel not found at 'VBoxContainer/EquipmentButton/BlinkingShadowPanel'");
        _equipmentAnimPlayer = GetNode<AnimationPlayer>("VBoxContainer/EquipmentButton/BlinkingShadowPanel/AnimationPlayer") ?? throw new System.NullReferenceException("AnimationPlayer not found at 'VBoxContainer/EquipmentButton/BlinkingShadowPanel/AnimationPlayer'");
        _shopBlinkPanel = GetNode<Panel>("VBoxContainer2/ShopButton/BlinkingShadowPanel") ?? throw new System.NullReferenceException("BlinkingShadowPanel not found at 'VBoxContainer2/ShopButton/BlinkingShadowPanel'");
        _shopAnimPlayer = GetNode<AnimationPlayer>("VBoxContainer2/ShopButton/BlinkingShadowPanel/AnimationPlayer") ?? throw new System.NullReferenceException("AnimationPlayer not found at 'VBoxContainer2/ShopButton/BlinkingShadowPanel/AnimationPlayer'");
        _inventoryBlinkPanel = GetNode<Panel>("VBoxContainer2/InventoryButton/BlinkingShadowPanel") ?? throw new System.NullReferenceException("BlinkingShadowPanel not found at 'VBoxContainer2/InventoryButton/BlinkingShadowPanel'");
        _inventoryAnimPlayer = GetNode<AnimationPlayer>("VBoxContainer2/InventoryButton/BlinkingShadowPanel/AnimationPlayer") ?? throw new System.NullReferenceException("AnimationPlayer not found at 'VBoxContainer2/InventoryButton/BlinkingShadowPanel/AnimationPlayer'");
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new System.NullReferenceException("AnimationPlayer not found at 'AnimationPlayer'");
        _adminButton = GetNode<Button>("AdminButton") ?? throw new System.NullReferenceException("AdminButton not found at 'AdminButton'");

        // Lancer l'animation "fade_in" au démarrage de la scène
        _animationPlayer.Play("fade_in");

        // Mise à jour des phases de clignotement
        UpdateBlinkingPanels();
        // These run only here, so the highlights show the state at scene load and are not
        // refreshed while the map stays open.
        UpdateAdminButtonVisibility();
    }

    /// <summary>
    /// The four checks are independent, so their order only decides which panel is updated first.
    /// </summary>
    private void UpdateBlinkingPanels()
    {
        UpdateLaboratoryBlinking();
        UpdateShopBlinking();
        UpdateInventoryBlinking();
        UpdateEquipmentBlinking();
    }

    /// <summary>
    /// Shown if any captured vermine count is above zero; an empty collection leaves the panel
    /// hidden.
    /// </summary>
    private void UpdateLaboratoryBlinking()
    {
        // Vérifier les conditions pour le labo
        bool showBlinkingPanel = PlayerInfoManager.Instance.CapturedVermines.Any(kvp => kvp.Value > 0);

        if (showBlinkingPanel)
        {
            _laboratoryBlinkPanel.Show();
            _laboratoryAnimPlayer.Play("blink");
        }
        else
        {
            _laboratoryBlinkPanel.Hide();
        }
    }

    /// <summary>
    /// Compares the coin balance against ShopItemCost only, not against any actual shop item price.
    /// </summary>
    private void UpdateShopBlinking()
    {
        // Vérifier si le joueur a assez de pièces pour la boutique
        bool showBlinkingPanel = PlayerInfoManager.Instance.Coins >= ShopItemCost;

        if (showBlinkingPanel)
        {
            _shopBlinkPanel.Show();
            _shopAnimPlayer.Play("blink");
        }
        else
        {
            _shopBlinkPanel.Hide();
        }
    }

    /// <summary>
    /// Shows the highlight when at least one item holds enough parts for its next quality step, and
    /// stops at the first such item.
    /// </summary>
    private void UpdateInventoryBlinking()
    {
        // Vérifier les conditions pour l'inventaire
        bool showBlinkingPanel = false;
        foreach (var weaponData in PlayerInfoManager.Instance.ItemsData)
        {
            // Items at or above Ultimate quality have no next step, so they are skipped.
            if (weaponData.Quality >= (int)VSConstManager.Quality.Ultimate)
            {
                continue;
            }
            // The requirement doubles per quality level, and the test below also needs one part
            // beyond it. At quality 0 the need is 2, so 3 parts are required; at quality 2 the
            // need is 8, so 9 parts are required.
            int requiredPartsForUpgrade = (int)System.Math.Pow(2, weaponData.Quality + 1);
            // Afficher le clignotement si la pièce accumulée est >= requise pour la prochaine amélioration
            if (weaponData.PartCollected - 1 >= requiredPartsForUpgrade)
            {
                showBlinkingPanel = true;
                // One match is enough, so the remaining items are not checked.
                break;
            }
        }

        // An empty ItemsData leaves showBlinkingPanel false, which hides the panel.
        if (showBlinkingPanel)
        {
            _inventoryBlinkPanel.Show();
            _inventoryAnimPlayer.Play("blink");
        }
        else
        {
            _inventoryBlinkPanel.Hide();
        }
    }

    /// <summary>
    /// Checks Defence, Speed, Zoom, Hp and Damages in turn. The first upgrade that is below max
    /// level and affordable at the stat's current level shows the highlight, and the later checks
    /// are skipped.
    /// </summary>
    private void UpdateEquipmentBlinking()
    {
        // Vérifier les conditions pour l'équipment
        bool showBlinkingPanel = false;
        // The current stat levels come from here, while the max-level and cost checks are done by
        // EquipmentManager.
        var equipmentData = PlayerInfoManager.Instance.EquipmentData;

        // Vérifier si l'amélioration d Defence est possible
        if (!EquipmentManager.Instance.IsMaxLevel(EquipmentManager.UpgradeType.Defence) && EquipmentManager.Instance.CanAffordUpgrade(equipmentData.DefenceLevel))
        {
            showBlinkingPanel = true;
        }
        // Vérifier si l'amélioration de Speed est possible
        else if (!EquipmentManager.Instance.IsMaxLevel(EquipmentManager.UpgradeType.Speed) && EquipmentManager.Instance.CanAffordUpgrade(equipmentData.SpeedLevel))
        {
            showBlinkingPanel = true;
        }
        // Vérifier si l'amélioration de Zoom est possible
        else if (!EquipmentManager.Instance.IsMaxLevel(EquipmentManager.UpgradeType.Zoom) && EquipmentManager.Instance.CanAffordUpgrade(equipmentData.ZoomLevel))
        {
            showBlinkingPanel = true;
        }
        // Vérifier si l'amélioration de Hp est possible
        else if (!EquipmentManager.Instance.IsMaxLevel(EquipmentManager.UpgradeType.Hp) && EquipmentManager.Instance.CanAffordUpgrade(equipmentData.HpLevel))
        {
            showBlinkingPanel = true;
        }
        // Vérifier si l'amélioration de Damages est possible
        else if (!EquipmentManager.Instance.IsMaxLevel(EquipmentManager.UpgradeType.Damages) && EquipmentManager.Instance.CanAffordUpgrade(equipmentData.DamagesLevel))
        {
            showBlinkingPanel = true;
        }

        if (showBlinkingPanel)
        {
            _equipmentBlinkPanel.Show();
            _equipmentAnimPlayer.Play("blink");
        }
        else
        {
            _equipmentBlinkPanel.Hide();
        }
    }

    /// <summary>
    /// Visibility follows IsAdmin at scene load only.
    /// </summary>
    private void UpdateAdminButtonVisibility()
    {
        // Afficher ou cacher le bouton "Admin" en fonction de PlayerInfoManager.IsAdmin
        _adminButton.Visible = PlayerInfoManager.Instance.IsAdmin;
    }

    /// <summary>
    /// Replaces the whole current scene tree with the main menu scene.
    /// </summary>
    private void OnBackButtonPressed()
    {
        // Retourner au menu principal
        GetTree().ChangeSceneToFile("res://scenes/main_menu.tscn");
    }

    /// <summary>
    /// Unlike the other handlers, this one goes through GameManager.GotoScene rather than calling
    /// ChangeSceneToFile directly.
    /// </summary>
    private void OnAdminButtonPressed()
    {
        GameManager.Instance.GotoScene("res://scenes/admin.tscn");
    }

    /// <summary>
    /// The laboratory highlight sits on this button's node path.
    /// </summary>
    private void OnVermineCodexButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/vermine_codex.tscn");
    }

    private void OnShopButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/shop.tscn");
    }

    private void OnInventoryButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/inventory.tscn");
    }

    private void OnEquipmentButtonPressed()
    {
        GetTree().ChangeSceneToFile("res://scenes/equipment.tscn");
    }
}
