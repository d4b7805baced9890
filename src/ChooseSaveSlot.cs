/*
 * Runs the save slot selection screen: three slot panels, a delete confirmation modal and a new
 * game difficulty modal. _Ready looks up every node by a fixed scene path and wires every signal,
 * throwing as soon as a lookup yields null or a connection does not return Error.Ok. Picking a
 * slot that exists loads it and switches to the main map. Picking an empty slot parks its id in
 * _pendingNewSlotId and opens the difficulty modal, whose Start button creates the slot and
 * switches scene. Deletion parks the id in _pendingDeleteSlotId until Yes or Cancel, and zero in
 * either pending field means nothing is pending.
 */
using Godot;
using System;
using VerminSlayer2.models;

public partial class ChooseSaveSlot : Node2D
{
    /// <summary>
    /// Panels map to slot ids 1, 2 and 3 by position; that id is passed explicitly on every
    /// UpdateDisplay call rather than stored here.
    /// </summary>
    private SaveSlotPanel _saveSlotPanel1;
    private SaveSlotPanel _saveSlotPanel2;
    private SaveSlotPanel _saveSlotPanel3;
    
    // Delete confirmation modal components
    private BasicModal _deleteConfirmationModal;
    private Label _deleteConfirmationLabel;
    private Button _yesButton;
    private Button _cancelButton;
    
    /// <summary>
    /// Slot awaiting delete confirmation; 0 means none, and OnDeleteConfirmed acts only on values
    /// above zero.
    /// </summary>
    private int _pendingDeleteSlotId = 0;
    
    // New game difficulty selection modal components
    private BasicModal _newGameDifficultySelection;
    private Label _difficultyDetailLabel;
    private Button _easyButton;
    private Button _normalButton;
    private Button _hardButton;
    private Button _nightMareButton;
    private Button _startButton;
    
    /// <summary>
    /// Empty slot chosen for a new game; 0 means none, and OnStartButtonPressed acts only on values
    /// above zero.
    /// </summary>
    private int _pendingNewSlotId = 0;
    /// <summary>
    /// Overwritten with Normal each time an empty slot is opened, so a choice made for one slot
    /// never carries over to the next.
    /// </summary>
    private DifficultyLevel _selectedDifficulty = DifficultyLevel.Normal;

    public override void _Ready()
    {
        // The paths are fixed to the scene layout, so renaming or moving any of these nodes breaks
        // _Ready with the matching message.
        _saveSlotPanel1 = GetNode<SaveSlotPanel>("CanvasLayer/MainPanel/VBoxContainer/SaveSlotPanel") ?? throw new NullReferenceException("SaveSlotPanel1 not found");
        _saveSlotPanel2 = GetNode<SaveSlotPanel>("CanvasLayer/MainPanel/VBoxContainer/SaveSlotPanel2") ?? throw new NullReferenceException("SaveSlotPanel2 not found");
        _saveSlotPanel3 = GetNode<SaveSlotPanel>("CanvasLayer/MainPanel/VBoxContainer/SaveSlotPanel3") ?? throw new NullReferenceException("SaveSlotPanel3 not found");
        
        // Get delete confirmation modal components
        _deleteConfirmationModal = GetNode<BasicModal>("CanvasLayer/DeleteConfirmationModal") ?? throw new NullReferenceException("DeleteConfirmationModal not found");
        _deleteConfirmationLabel = GetNode<Label>("CanvasLayer/DeleteConfirmationModal/Panel/DeleteConfirmationLabel") ?? throw new NullReferenceException("DeleteConfirmationLabel not found");
        _yesButton = GetNode<Button>("CanvasLayer/DeleteConfirmationModal/YesButton") ?? throw new NullReferenceException("YesButton not found");
        _cancelButton = GetNode<Button>("CanvasLayer/DeleteConfirmationModal/CancelButton") ?? throw new NullReferenceException("CancelButton not found");
        
        // Panels are filled with their slot data before any signal is connected.
        _saveSlotPanel1.UpdateDisplay(1);
        _saveSlotPanel2.UpdateDisplay(2);
        _saveSlotPanel3.UpdateDisplay(3);
        
        // Connect to the SlotSelected signal
        var connectResult1 = _saveSlotPanel1.Connect(SaveSlotPanel.SignalName.SlotSelected, Callable.From((int slotId) => OnSlotSelected(slotId)));
        if (connectResult1 != Error.Ok)
        {
            // A failed connection is fatal and stops _Ready before the rest of the wiring,
            // including the difficulty modal lookups further down.
            throw new ArgumentException($"Error connecting SaveSlotPanel1 SlotSelected signal: {connectResult1}");
        }
        
        var connectResult2 = _saveSlotPanel2.Connect(SaveSlotPanel.SignalName.SlotSelected, Callable.From((int slotId) => OnSlotSelected(slotId)));
        if (connectResult2 != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SaveSlotPanel2 SlotSelected signal: {connectResult2}");
        }
        
        var connectResult3 = _saveSlotPanel3.Connect(SaveSlotPanel.SignalName.SlotSelected, Callable.From((int slotId) => OnSlotSelected(slotId)));
        if (connectResult3 != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SaveSlotPanel3 SlotSelected signal: {connectResult3}");
        }
        
        // Connect to the DeleteButtonPressed signal
        var deleteConnectResult1 = _saveSlotPanel1.Connect(SaveSlotPanel.SignalName.DeleteButtonPressed, Callable.From((int slotId) => OnDeleteButtonPressed(slotId)));
        if (deleteConnectResult1 != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SaveSlotPanel1 DeleteButtonPressed signal: {deleteConnectResult1}");
        }
        
        var deleteConnectResult2 = _saveSlotPanel2.Connect(SaveSlotPanel.SignalName.DeleteButtonPressed, Callable.From((int slotId) => OnDeleteButtonPressed(slotId)));
        if (deleteConnectResult2 != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SaveSlotPanel2 DeleteButtonPressed signal: {deleteConnectResult2}");
        }
        
        var deleteConnectResult3 = _saveSlotPanel3.Connect(SaveSlotPanel.SignalName.DeleteButtonPressed, Callable.From((int slotId) => OnDeleteButtonPressed(slotId)));
        if (deleteConnectResult3 != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SaveSlotPanel3 DeleteButtonPressed signal: {deleteConnectResult3}");
        }
        
        // Connect yes and cancel buttons
        var yesConnectResult = _yesButton.Connect(Button.SignalName.Pressed, Callable.From(OnDeleteConfirmed));
        if (yesConnectResult != Error.Ok)
        {
            throw new ArgumentException($"Error connecting YesButton signal: {yesConnectResult}");
        }
        
        var cancelConnectResult = _cancelButton.Connect(Button.SignalName.Pressed, Callable.From(OnDeleteCanceled));
        if (cancelConnectResult != Error.Ok)
        {
            throw new ArgumentException($"Error connecting CancelButton signal: {cancelConnectResult}");
        }
        
        // Get difficulty selection modal components
        _newGameDifficultySelection = GetNode<BasicModal>("CanvasLayer/NewGameDifficultySelection") ?? throw new NullReferenceException("NewGameDifficultySelection not found");
        _difficultyDetailLabel = GetNode<Label>("CanvasLayer/NewGameDifficultySelection/Panel/DifficultyDetailLabel") ?? throw new NullReferenceException("DifficultyDetailLabel not found");
        _easyButton = GetNode<Button>("CanvasLayer/NewGameDifficultySelection/HBoxContainer/EasyButton") ?? throw new NullReferenceException("EasyButton not found");
        _normalButton = GetNode<Button>("CanvasLayer/NewGameDifficultySelection/HBoxContainer/NormalButton") ?? throw new NullReferenceException("NormalButton not found");
        _hardButton = GetNode<Button>("CanvasLayer/NewGameDifficultySelection/HBoxContainer/HardButton") ?? throw new NullReferenceException("HardButton not found");
        _nightMareButton = GetNode<Button>("CanvasLayer/NewGameDifficultySelection/HBoxContainer/NightMareButton") ?? throw new NullReferenceException("NightMareButton not found");
        _startButton = GetNode<Button>("CanvasLayer/NewGameDifficultySelection/StartButton") ?? throw new NullReferenceException("StartButton not found");
        
        // Connect difficulty buttons
        var easyConnect = _easyButton.Connect(Button.SignalName.Pressed, Callable.From(OnEasyButtonPressed));
        if (easyConnect != Error.Ok)
        {
            throw new ArgumentException($"Error connecting EasyButton signal: {easyConnect}");
        }
        
        var normalConnect = _normalButton.Connect(Button.SignalName.Pressed, Callable.From(OnNormalButtonPressed));
        if (normalConnect != Error.Ok)
        {
            throw new ArgumentException($"Error connecting NormalButton signal: {normalConnect}");
        }
        
        var hardConnect = _hardButton.Connect(Button.SignalName.Pressed, Callable.From(OnHardButtonPressed));
        if (hardConnect != Error.Ok)
        {
            throw new ArgumentException($"Error connecting HardButton signal: {hardConnect}");
        }
        
        var nightMareConnect = _nightMareButton.Connect(Button.SignalName.Pressed, Callable.From(OnNightMareButtonPressed));
        if (nightMareConnect != Error.Ok)
        {
            throw new ArgumentException($"Error connecting NightMareButton signal: {nightMareConnect}");
        }
        
        var startConnect = _startButton.Connect(Button.SignalName.Pressed, Callable.From(OnStartButtonPressed));
        if (startConnect != Error.Ok)
        {
            throw new ArgumentException($"Error connecting StartButton signal: {startConnect}");
        }
        
        // Update NightMare button state
        UpdateNightMareButtonState();
    }
    
    private void OnSlotSelected(int slotId)
    {
        // A slot that exists is loaded and the scene changes at once, so no modal is involved for
        // it.
        if (PlayerInfoManager.Instance.SlotExists(slotId))
        {
            // Slot exists, load it
            PlayerInfoManager.Instance.LoadSlot(slotId);
            GameManager.Instance.GotoScene("res://scenes/main_map.tscn");
        }
        else
        {
            // Slot is empty, show difficulty selection
            _pendingNewSlotId = slotId;
            _selectedDifficulty = DifficultyLevel.Normal; // Reset to Normal
            // The description is refreshed to match the reset choice, otherwise the label would
            // still describe the last difficulty picked.
            UpdateDifficultyDetailLabel();
            // Checked again on every opening because deletions since _Ready may have removed the
            // only slot that reached Hard.
            UpdateNightMareButtonState();
            _newGameDifficultySelection.ShowModal();
        }
    }
    
    private void OnDeleteButtonPressed(int slotId)
    {
        _pendingDeleteSlotId = slotId;
        // The translated prefix is joined directly with the number, so slot 2 gives the prefix
        // text followed by "2 ?".
        _deleteConfirmationLabel.Text = $"{TranslationManager.Tr("menu.delete_slot_confirm")}{slotId} ?";
        _deleteConfirmationModal.ShowModal();
    }
    
    private void OnDeleteConfirmed()
    {
        if (_pendingDeleteSlotId > 0)
        {
            // The deleted slot can be any of the three, so all panels are refreshed below rather
            // than just one.
            PlayerInfoManager.Instance.DeleteSlot(_pendingDeleteSlotId);
            
            // Refresh all slots display
            _saveSlotPanel1.UpdateDisplay(1);
            _saveSlotPanel2.UpdateDisplay(2);
            _saveSlotPanel3.UpdateDisplay(3);
            
            // Update NightMare button state
            UpdateNightMareButtonState();
            
            _deleteConfirmationModal.HideModal();
            // Cleared after the delete so a repeated Yes press finds 0 and does nothing.
            _pendingDeleteSlotId = 0;
        }
    }
    
    private void OnDeleteCanceled()
    {
        // Resetting the id means a later Yes cannot delete the slot that was just canceled.
        _deleteConfirmationModal.HideModal();
        _pendingDeleteSlotId = 0;
    }
    
    private void OnEasyButtonPressed()
    {
        _selectedDifficulty = DifficultyLevel.Easy;
        UpdateDifficultyDetailLabel();
    }
    
    private void OnNormalButtonPressed()
    {
        _selectedDifficulty = DifficultyLevel.Normal;
        UpdateDifficultyDetailLabel();
    }
    
    private void OnHardButtonPressed()
    {
        _selectedDifficulty = DifficultyLevel.Hard;
        UpdateDifficultyDetailLabel();
    }
    
    private void OnNightMareButtonPressed()
    {
        // Reachable only while the button is enabled; this handler itself does not check whether
        // Nightmare is unlocked.
        _selectedDifficulty = DifficultyLevel.Nightmare;
        UpdateDifficultyDetailLabel();
    }
    
    private void OnStartButtonPressed()
    {
        // Start does nothing unless an empty slot was picked first through OnSlotSelected.
        if (_pendingNewSlotId > 0)
        {
            // The slot is created with whatever difficulty is current, which is Normal unless
            // another button was pressed after the modal opened.
            PlayerInfoManager.Instance.CreateNewSlot(_pendingNewSlotId, _selectedDifficulty);
            _newGameDifficultySelection.HideModal();
            _pendingNewSlotId = 0;
            
            // Refresh all slots display
            _saveSlotPanel1.UpdateDisplay(1);
            _saveSlotPanel2.UpdateDisplay(2);
            _saveSlotPanel3.UpdateDisplay(3);
            
            // Same destination as loading an existing slot, so both paths end in the main map.
            GameManager.Instance.GotoScene("res://scenes/main_map.tscn");
        }
    }
    
    private void UpdateDifficultyDetailLabel()
    {
        // Each difficulty maps to its own translation key; any value outside the four known ones
        // falls back to the Normal description.
        _difficultyDetailLabel.Text = _selectedDifficulty switch
        {
            DifficultyLevel.Easy => TranslationManager.Tr("difficulty.easy_desc"),
            DifficultyLevel.Normal => TranslationManager.Tr("difficulty.normal_desc"),
            DifficultyLevel.Hard => TranslationManager.Tr("difficulty.hard_desc"),
            DifficultyLevel.Nightmare => TranslationManager.Tr("difficulty.nightmare_desc"),
            _ => TranslationManager.Tr("difficulty.normal_desc")
        };
    }
    
    private void UpdateNightMareButtonState()
    {
        // Check if any slot has reached Hard difficulty level
        bool hasReachedHard = PlayerInfoManager.Instance.HasAnySlotReachedDifficulty(DifficultyLevel.Hard);
        // Nightmare stays disabled until PlayerInfoManager reports that at least one slot has
        // reached Hard; the button's Disabled flag is the only gate on choosing it.
        _nightMareButton.Disabled = !hasReachedHard;
    }
}
