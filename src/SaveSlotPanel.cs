/*
 * Shows one save slot's summary. UpdateDisplay reads the slot's data from PlayerInfoManager. When
 * data exists, it fills the labels with the translated slot number, the difficulty, the level
 * reached against the final level, and the coin and star counts; otherwise it shows the new-game
 * label. _Ready must run first, because it resolves the label nodes and wires the remove button.
 * The remove button and OnPanelPressed emit DeleteButtonPressed and SlotSelected with the current
 * SlotId, leaving deletion and selection to the listeners.
 */
using Godot;
using System;
using VerminSlayer2.models;

/// <summary>
/// Represents a save slot panel. Displays the informations of a save slot.
/// </summary>
public partial class SaveSlotPanel : Panel
{
    /// <summary>
    /// Defaults to 1 and is overwritten by UpdateDisplay, so both signals carry the id of the slot
    /// last displayed.
    /// </summary>
    [Export]
    public int SlotId { get; set; } = 1;

    // UI References
    private Control _slotControl;
    private Label _newGameLabel;
    private Label _slotLabel;
    private Label _difficultyLabel;
    private Label _levelLabel;
    private Label _coinsLabel;
    private Label _starLabel;
    private Label _researchCoinsLabel;
    private Button _removeSlotButton;

    public override void _Ready()
    {
        // Get node references
        _slotControl = GetNode<Control>("SlotControl") ?? throw new ArgumentNullException("SlotControl node not found");
        _newGameLabel = GetNode<Label>("NewGameLabel") ?? throw new ArgumentNullException("NewGameLabel node not found");
        _slotLabel = GetNode<Label>("SlotControl/SlotLabel") ?? throw new ArgumentNullException("SlotLabel node not found");
        _difficultyLabel = GetNode<Label>("SlotControl/DifficultyLabel") ?? throw new ArgumentNullException("DifficultyLabel node not found");
        _levelLabel = GetNode<Label>("SlotControl/Line2HBoxContainer/LevelLabel") ?? throw new ArgumentNullException("LevelLabel node not found");
        _coinsLabel = GetNode<Label>("SlotControl/Line2HBoxContainer/HBoxContainer/CoinsLabel") ?? throw new ArgumentNullException("CoinsLabel node not found");
        _starLabel = GetNode<Label>("SlotControl/Line2HBoxContainer/HBoxContainer3/StarLabel") ?? throw new ArgumentNullException("StarLabel node not found");
        _researchCoinsLabel = GetNode<Label>("SlotControl/Line2HBoxContainer/HBoxContainer2/ResearchCoinsLabel") ?? throw new ArgumentNullException("ResearchCoinsLabel node not found");
        _removeSlotButton = GetNode<Button>("SlotControl/RemoveSlotButton") ?? throw new ArgumentNullException("RemoveSlotButton node not found");

        // Connect reports failure through its returned Error rather than an exception, so the next
        // line turns a non-Ok result into a thrown exception.
        Error error = _removeSlotButton.Connect(Button.SignalName.Pressed, Callable.From(OnRemoveSlotButtonPressed));
        if (error != Error.Ok) throw new ArgumentException($"Error connecting RemoveSlotButton signal: {error}");
    }

    public void UpdateDisplay(int slotId)
    {
        // Stored before the lookup, so signals emitted later report this slot even when it turns
        // out to be empty.
        SlotId = slotId;
        GameSlotData slotData = PlayerInfoManager.Instance.GetGameSlotData(slotId);

        // Null data means the slot holds no save, which selects the new-game layout below.
        if (slotData != null)
        {
            _newGameLabel.Visible = false;
            _slotControl.Visible = true;
            _removeSlotButton.Visible = true;

            // The translated prefix is followed directly by the number with no separator, so any
            // spacing must come from the translation text.
            _slotLabel.Text = $"{TranslationManager.Tr("menu.slot")}{slotId}";
            _difficultyLabel.Text = TranslationManager.Tr("menu.difficulty") + " " + FormatDifficulty(slotData.Difficulty);

            int finalLevel = LevelRepository.Instance.GetFinalLevel();
            // For example, player level 3 with a final level of 10 shows the translated word, then
            // "3 / 10".
            _levelLabel.Text = $"{TranslationManager.Tr("menu.level")} {slotData.PlayerLevel} / {finalLevel}";
            _coinsLabel.Text = slotData.Coins.ToString();
            _starLabel.Text = slotData.StarsCollected.ToString();
            _researchCoinsLabel.Text = slotData.ResearchCoins.ToString();
        }
        else
        {
            _newGameLabel.Visible = true;
            _slotControl.Visible = false;
            // Hiding the remove button on an empty slot means the UI cannot raise
            // DeleteButtonPressed for it.
            _removeSlotButton.Visible = false;
        }
    }

    // Signal for slot selection
    [Signal]
    public delegate void SlotSelectedEventHandler(int slotId);

    [Signal]
    public delegate void DeleteButtonPressedEventHandler(int slotId);

    // Handle panel input
    private void OnPanelPressed()
    {
        EmitSignal(SignalName.SlotSelected, SlotId);
    }

    // Handle delete button press
    private void OnRemoveSlotButtonPressed()
    {
        EmitSignal(SignalName.DeleteButtonPressed, SlotId);
    }

    private string FormatDifficulty(DifficultyLevel difficulty)
    {
        // Any value outside the four listed levels falls back to the normal difficulty text.
        return difficulty switch
        {
            DifficultyLevel.Easy => TranslationManager.Tr("difficulty.easy"),
            DifficultyLevel.Normal => TranslationManager.Tr("difficulty.normal"),
            DifficultyLevel.Hard => TranslationManager.Tr("difficulty.hard"),
            DifficultyLevel.Nightmare => TranslationManager.Tr("difficulty.nightmare"),
            _ => TranslationManager.Tr("difficulty.normal"),
        };
    }
}
