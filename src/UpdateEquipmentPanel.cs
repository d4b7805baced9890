/*
 * Shows one upgradeable equipment stat in a Godot panel and lets the player upgrade it; each
 * instance picks its stat through the exported StatType. _Ready looks up the child nodes, connects
 * the button's Pressed signal to OnUpgradeButtonPressed and draws the panel once. All displayed
 * values come from EquipmentManager.Instance. UpdateDisplay reads the stat's level once and passes
 * that value to each button, label and indicator helper, so they all agree. A press asks the
 * manager to upgrade, refreshes the research coin panel only when the upgrade succeeds, and then
 * redraws.
 */
using Godot;

public partial class UpdateEquipmentPanel : Panel
{
    /// <summary>
    /// Chosen in the inspector, this sets the icon frame, the label prefix, and which level the
    /// manager reads and upgrades for this panel.
    /// </summary>
    [Export]
    public EquipmentManager.UpgradeType StatType { get; set; } =
        EquipmentManager.UpgradeType.Defence;

    //Max level option
    private const int MaxLevel = 5;

    // Noeuds UI
    private Button _upgradeButton;
    private AnimatedSprite2D _iconSprite;
    private Label _costLabel;
    private Label _bonusValueLabel;
    /// <summary>
    /// Indexed by level slot, from 0 to MaxLevel - 1. Each slot pairs a filled panel with an empty
    /// panel, and UpdateIndicators shows exactly one of the two.
    /// </summary>
    private Panel[] _activatedIndicators;
    private Panel[] _deactivatedIndicators;

    /// <summary>
    /// Called when the node is ready to be used.
    /// </summary>
    public override void _Ready()
    {
        // Récupération des noeuds
        _upgradeButton =
            GetNode<Button>("VBoxContainer/DefencePlusButton")
            ?? throw new System.NullReferenceException(
                "DefencePlusButton not found at 'VBoxContainer/DefencePlusButton'"
            );
        _iconSprite =
            GetNode<AnimatedSprite2D>("HBoxContainer2/Panel/AnimatedSprite2D")
            ?? throw new System.NullReferenceException(
                "AnimatedSprite2D not found at 'HBoxContainer2/Panel/AnimatedSprite2D'"
            );
        _costLabel =
            GetNode<Label>("HBoxContainer2/VBoxContainer/CostPanel/HBoxContainer/CostLabel")
            ?? throw new System.NullReferenceException(
                "CostLabel not found at 'HBoxContainer2/VBoxContainer/CostPanel/CostLabel'"
            );
        _bonusValueLabel =
            GetNode<Label>(
                "HBoxContainer2/VBoxContainer/BonusValuePanel/BonusValueLabel"
            )
            ?? throw new System.NullReferenceException(
                "BonusValueLabel not found at 'HBoxContainer2/VBoxContainer/BonusValuePanel/BonusValueLabel'"
            );
        HBoxContainer indicatorContainer =
            GetNode<HBoxContainer>("VBoxContainer/PanelIndicatorContainer")
            ?? throw new System.NullReferenceException(
                "PanelIndicatorContainer not found at 'VBoxContainer/PanelIndicatorContainer'"
            );

        // Both arrays are sized by MaxLevel, but the five lookups below fill fixed indices 0 to 4.
        // If MaxLevel changes, those lookups must change with it: a smaller value makes the
        // assignments go out of range, and a larger one leaves null slots that UpdateIndicators
        // skips.
        _activatedIndicators = new Panel[MaxLevel];
        _deactivatedIndicators = new Panel[MaxLevel];

        _activatedIndicators[0] =
            indicatorContainer.GetNode<Panel>("ActivatedIndicatorPanel")
            ?? throw new System.NullReferenceException("ActivatedIndicatorPanel not found");
        _activatedIndicators[1] =
            indicatorContainer.GetNode<Panel>("ActivatedIndicatorPanel2")
            ?? throw new System.NullReferenceException("ActivatedIndicatorPanel2 not found");
        _activatedIndicators[2] =
            indicatorContainer.GetNode<Panel>("ActivatedIndicatorPanel3")
            ?? throw new System.NullReferenceException("ActivatedIndicatorPanel3 not found");
        _activatedIndicators[3] =
            indicatorContainer.GetNode<Panel>("ActivatedIndicatorPanel4")
            ?? throw new System.NullReferenceException("ActivatedIndicatorPanel4 not found");
        _activatedIndicators[4] =
            indicatorContainer.GetNode<Panel>("ActivatedIndicatorPanel5")
            ?? throw new System.NullReferenceException("ActivatedIndicatorPanel5 not found");

        _deactivatedIndicators[0] =
            indicatorContainer.GetNode<Panel>("DesactivatedIndicatorPanel")
            ?? throw new System.NullReferenceException("DesactivatedIndicatorPanel not found");
        _deactivatedIndicators[1] =
            indicatorContainer.GetNode<Panel>("DesactivatedIndicatorPanel2")
            ?? throw new System.NullReferenceException("DesactivatedIndicatorPanel2 not found");
        _deactivatedIndicators[2] =
            indicatorContainer.GetNode<Panel>("DesactivatedIndicatorPanel3")
            ?? throw new System.NullReferenceException("DesactivatedIndicatorPanel3 not found");
        _deactivatedIndicators[3] =
            indicatorContainer.GetNode<Panel>("DesactivatedIndicatorPanel4")
            ?? throw new System.NullReferenceException("DesactivatedIndicatorPanel4 not found");
        _deactivatedIndicators[4] =
            indicatorContainer.GetNode<Panel>("DesactivatedIndicatorPanel5")
            ?? throw new System.NullReferenceException("DesactivatedIndicatorPanel5 not found");

        // Connexion du bouton avec vérification
        Error connectResult = _upgradeButton.Connect(
            Button.SignalName.Pressed,
            Callable.From(OnUpgradeButtonPressed)
        );
        // Throwing here stops _Ready, rather than leaving a panel whose button does nothing.
        if (connectResult != Error.Ok)
        {
            throw new System.ArgumentException("Error connecting Pressed signal: " + connectResult);
        }
        // The first draw must come after every lookup above, because the helpers use the node
        // fields directly.
        UpdateDisplay();
    }

    /// <summary>
    /// Updates all visual elements (sprite frame, cost, bonus, indicators).
    /// </summary>
    public void UpdateDisplay()
    {
        UpdateIconFrame();
        // The level is read once, so the button, cost, bonus and indicators are all built from the
        // same value.
        int currentLevel = GetCurrentLevel();
        UpdateButtonState(currentLevel); // disable the button + le texte
        UpdateCostLabel(currentLevel);
        UpdateBonusValueLabel(currentLevel);
        UpdateIndicators(currentLevel);
    }

    /// <summary>
    /// Sets the sprite frame corresponding to the stat type.
    /// </summary>
    private void UpdateIconFrame()
    {
        // Each number indexes a frame of the sprite's animation, so the frame order must match
        // this mapping. An unmatched type falls back to frame 0, the same frame as Hp.
        int frame = StatType switch
        {
            EquipmentManager.UpgradeType.Hp => 0,
            EquipmentManager.UpgradeType.Zoom => 1,
            EquipmentManager.UpgradeType.Speed => 2,
            EquipmentManager.UpgradeType.Defence => 3,
            EquipmentManager.UpgradeType.Damages => 4,
            _ => 0,
        };

        _iconSprite.Frame = frame;
    }

    /// <summary>
    /// Updates the button text and disables it once the max level is reached.
    /// </summary>
    /// <param name="currentLevel"></param>   
    private void UpdateButtonState(int currentLevel)
    {
        // Using >= instead of == means any level above MaxLevel also counts as maxed and keeps the
        // button disabled.
        bool isMax = currentLevel >= MaxLevel;
        if (isMax)
        {
            // gerer le max level en affichant le boutton désactiver + changer le texte
            _upgradeButton.Text = "MAX";
            _upgradeButton.Disabled = true;
        }
        else
        {
            _upgradeButton.Text = "Upgrade";
            _upgradeButton.Disabled = false;
        }
    }

    /// <summary>
    /// Updates the cost label; shows "-" if level is maxed.
    /// </summary>
    private void UpdateCostLabel(int currentLevel)
    {
        bool isMax = currentLevel >= MaxLevel;
        if (isMax)
        {
            // At max level, the cost lookup is skipped and a dash is shown instead.
            _costLabel.Text = "-";
        }
        else
        {
            // The manager is asked with the current level. For example, at level 2 the label shows
            // GetUpgradeCost(2).
            int cost = EquipmentManager.Instance.GetUpgradeCost(currentLevel);
            _costLabel.Text = cost.ToString();
        }
    }

    /// <summary>
    /// Updates the bonus label (e.g. "Def +10%").
    /// </summary>
    private void UpdateBonusValueLabel(int currentLevel)
    {
        string description = GetStatDescription();
        // Each level adds 10 percent. A Defence panel at level 3 reads "Def +30%", and at level 5
        // it reads "Def +50%".
        int bonusPercent = currentLevel * 10;
        _bonusValueLabel.Text = $"{description} +{bonusPercent}%";
    }

    /// <summary>
    /// Returns the shorthand or full name of the stat (used in UI).
    /// </summary>
    private string GetStatDescription()
    {
        // An unmatched type returns an empty prefix, so the bonus label would read just " +30%".
        return StatType switch
        {
            EquipmentManager.UpgradeType.Hp => "HP",
            EquipmentManager.UpgradeType.Zoom => "Zoom",
            EquipmentManager.UpgradeType.Speed => "Speed",
            EquipmentManager.UpgradeType.Defence => "Def",
            EquipmentManager.UpgradeType.Damages => "DMG",
            _ => "",
        };
    }

    /// <summary>
    /// Shows or hides the level indicator panels according to current level.
    /// </summary>
    private void UpdateIndicators(int currentLevel)
    {
        // With a level of 2, slots 0 and 1 show their activated panel and slots 2 to 4 show their
        // deactivated panel. A level of 0 shows every slot as empty.
        for (int i = 0; i < MaxLevel; i++)
        {
            bool filled = i < currentLevel;
            // These null checks let the loop skip slots that were never filled.
            if (_activatedIndicators[i] != null)
                _activatedIndicators[i].Visible = filled;
            if (_deactivatedIndicators[i] != null)
                _deactivatedIndicators[i].Visible = !filled;
        }
    }

    private int GetCurrentLevel()
    {
        // The level is not cached in the panel; every redraw asks EquipmentManager again.
        return EquipmentManager.Instance.GetLevel(StatType);
    }

    /// <summary>
    /// Called when the player clicks the upgrade button.
    /// </summary>
    private void OnUpgradeButtonPressed()
    {
        // Upgrade reports whether the level was raised. The redraw below runs either way, so a
        // failed press still resyncs the panel with the manager.
        bool success = EquipmentManager.Instance.Upgrade(StatType);
        if (success == true)
        {
            // The coin panel is only touched when the upgrade succeeded.
            UpdateResearchCoinPanel();
        }
        UpdateDisplay();
    }

    private void UpdateResearchCoinPanel()
    {
        // This absolute path only resolves while a root node named Equipement holds this layout.
        // The node is looked up again on each successful upgrade, and if it is missing the
        // exception ends the press handler before UpdateDisplay runs.
        SearchCoinsPanel searchCoinsPanel =
            GetNode<SearchCoinsPanel>("/root/Equipement/CanvasLayer/UI/SearchCoinPanel")
            ?? throw new System.NullReferenceException(
                "SearchCoinPanel not found at '/root/Equipement/CanvasLayer/UI/SearchCoinPanel'"
            );
        // Appelle la méthode publique UpdateResearchCoins()
        searchCoinsPanel.UpdateResearchCoins();
    }
}
