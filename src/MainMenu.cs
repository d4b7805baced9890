/*
 * Builds the main menu: on ready it starts the menu music, finds the parameters and
 * language-selection modals and their buttons under CanvasLayer, and connects each button's
 * Pressed signal to a handler. Each language button passes a fixed code to TranslationManager and
 * then closes the language modal. The music and VFX buttons pass their toggled state to
 * AudioService as mute flags. Before any press, _Ready copies the current mute flags back onto
 * those buttons. Every lookup and connection in _Ready throws on failure, so a broken scene stops
 * here instead of leaving dead buttons.
 */
using Godot;
using System;

public partial class MainMenu : Node2D
{
    /// <summary>
    /// These are assigned only in _Ready; the null! initialisers silence nullable warnings, so
    /// calling a Show or Hide method before _Ready would dereference null.
    /// </summary>
    private BasicModal _parametersModal = null!;
    private BasicModal _languageSelectionModal = null!;
    private TextureButton _languageButton = null!;
    private TextureButton _enButton = null!;
    private TextureButton _frButton = null!;
    private TextureButton _grButton = null!;
    private TextureButton _spButton = null!;
    private TextureButton _pgButton = null!;
    private TextureButton _musicMuteButton = null!;
    private TextureButton _vfxMuteButton = null!;

    public override void _Ready()
    {
        // Play main menu theme music with fade-in
        AudioService.Instance.PlayMusic("res://assets/audio/main_menu_theme.mp3", fadeIn: true);
        CursorManager.Instance.SetNavigationCursor();
        
        // Each ?? throw turns a null lookup into an exception that names the node, so a renamed or
        // moved node fails here rather than at the first click.
        _parametersModal = GetNode<BasicModal>("CanvasLayer/ParametersModal") ?? throw new NullReferenceException("ParametersModal not found at 'CanvasLayer/ParametersModal'");
        _languageSelectionModal = GetNode<BasicModal>("CanvasLayer/LanguageSelectionModal") ?? throw new NullReferenceException("LanguageSelectionModal not found at 'CanvasLayer/LanguageSelectionModal'");
        // The mute and language buttons sit inside each modal's HBoxContainer, so these paths
        // break if that layout changes.
        _languageButton = GetNode<TextureButton>("CanvasLayer/ParametersModal/HBoxContainer/LanguageButton") ?? throw new NullReferenceException("LanguageButton not found");
        _musicMuteButton = GetNode<TextureButton>("CanvasLayer/ParametersModal/HBoxContainer/MusicMuteButton") ?? throw new NullReferenceException("MusicMuteButton not found");
        _vfxMuteButton = GetNode<TextureButton>("CanvasLayer/ParametersModal/HBoxContainer/VFXMuteButton") ?? throw new NullReferenceException("VFXMuteButton not found");
        _enButton = GetNode<TextureButton>("CanvasLayer/LanguageSelectionModal/HBoxContainer/EnButton") ?? throw new NullReferenceException("EnButton not found");
        _frButton = GetNode<TextureButton>("CanvasLayer/LanguageSelectionModal/HBoxContainer/FrButton") ?? throw new NullReferenceException("FrButton not found");
        _grButton = GetNode<TextureButton>("CanvasLayer/LanguageSelectionModal/HBoxContainer/GrButton") ?? throw new NullReferenceException("GrButton not found");
        _spButton = GetNode<TextureButton>("CanvasLayer/LanguageSelectionModal/HBoxContainer/SpButton") ?? throw new NullReferenceException("SpButton not found");
        _pgButton = GetNode<TextureButton>("CanvasLayer/LanguageSelectionModal/HBoxContainer/PgButton") ?? throw new NullReferenceException("PgButton not found");
        
        // Connect to language_button
        var error = _languageButton.Connect(BaseButton.SignalName.Pressed, Callable.From(ShowLanguageSelectionModal));
        // Connect reports failure as an Error value instead of throwing, so each result is checked
        // and raised as an exception to stop setup.
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting LanguageButton signal: {error}");
        }

        // Connect to language buttons
        error = _enButton.Connect(BaseButton.SignalName.Pressed, Callable.From(OnEnglishButtonPressed));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting EnButton signal: {error}");
        }

        error = _frButton.Connect(BaseButton.SignalName.Pressed, Callable.From(OnFrenchButtonPressed));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting FrButton signal: {error}");
        }

        error = _grButton.Connect(BaseButton.SignalName.Pressed, Callable.From(OnGermanButtonPressed));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting GrButton signal: {error}");
        }

        error = _spButton.Connect(BaseButton.SignalName.Pressed, Callable.From(OnSpanishButtonPressed));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting SpButton signal: {error}");
        }

        error = _pgButton.Connect(BaseButton.SignalName.Pressed, Callable.From(OnPortugueseButtonPressed));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting PgButton signal: {error}");
        }

        // Connect to TranslationManager language change event
        if (TranslationManager.Instance != null)
        {
            // This is skipped when there is no TranslationManager; the language handlers check the
            // same instance, so their buttons then do nothing and the language modal stays open.
            error = TranslationManager.Instance.Connect(TranslationManager.SignalName.LanguageChanged, Callable.From<string>(OnLanguageChanged));
            if (error != Error.Ok)
            {
                throw new ArgumentException($"Error connecting TranslationManager LanguageChanged signal: {error}");
            }
        }

        // Connect to music and VFX mute buttons from parameters modal
        error = _musicMuteButton.Connect(BaseButton.SignalName.Pressed, Callable.From(ToggleMusic));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting MusicMuteButton signal: {error}");
        }

        error = _vfxMuteButton.Connect(BaseButton.SignalName.Pressed, Callable.From(ToggleVfx));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting VFXMuteButton signal: {error}");
        }

        // Sync toggle button states with the audio service
        if (AudioService.Instance != null)
        {
            // This runs after the connections and only copies state onto the buttons, so they
            // start out showing the current mute flags; ToggleMusic and ToggleVfx later treat
            // ButtonPressed as the mute value.
            _musicMuteButton.ButtonPressed = AudioService.Instance.IsMusicMuted();
            _vfxMuteButton.ButtonPressed = AudioService.Instance.IsVfxMuted();
        }
    }

    public override void _Process(double delta)
    {
    }

    public void ShowParametersModal()
    {
        _parametersModal.ShowModal();
    }

    public void HideParametersModal()
    {
        _parametersModal.HideModal();
    }

    /// <summary>
    /// This is opened from LanguageButton inside the parameters modal, and the parameters modal is
    /// left as it is while the language modal is shown.
    /// </summary>
    public void ShowLanguageSelectionModal()
    {
        _languageSelectionModal.ShowModal();
    }

    public void HideLanguageSelectionModal()
    {
        _languageSelectionModal.HideModal();
    }

    public void ToggleMusic()
    {
        // The null checks make this do nothing before _Ready or without an AudioService. For
        // example, when the button becomes pressed, isPressed is true and music is muted; when it
        // is toggled back to false, music is unmuted.
        if (AudioService.Instance != null && _musicMuteButton != null)
        {
            bool isPressed = _musicMuteButton.ButtonPressed;
            AudioService.Instance.SetMusicMuted(isPressed);
        }
    }

    public void ToggleVfx()
    {
        // Mirrors ToggleMusic for the VFX flag: a pressed button means VFX is muted.
        if (AudioService.Instance != null && _vfxMuteButton != null)
        {
            bool isPressed = _vfxMuteButton.ButtonPressed;
            AudioService.Instance.SetVfxMuted(isPressed);
        }
    }

    private void OnTextureButtonPressed()
    {
        // Replaces the whole current scene with the save-slot chooser scene loaded from file.
        GetTree().ChangeSceneToFile("res://scenes/choose_save_slot.tscn");
    }

    private void OnEnglishButtonPressed()
    {
        // The language is set before the modal is hidden, and without a TranslationManager neither
        // happens. The codes are ISO 639-1, so the Gr button maps to "de" and the Pg button maps
        // to "pt".
        if (TranslationManager.Instance != null)
        {
            TranslationManager.Instance.SetLanguage("en");
            HideLanguageSelectionModal();
        }
    }

    private void OnFrenchButtonPressed()
    {
        if (TranslationManager.Instance != null)
        {
            TranslationManager.Instance.SetLanguage("fr");
            HideLanguageSelectionModal();
        }
    }

    private void OnGermanButtonPressed()
    {
        if (TranslationManager.Instance != null)
        {
            TranslationManager.Instance.SetLanguage("de");
            HideLanguageSelectionModal();
        }
    }

    private void OnSpanishButtonPressed()
    {
        if (TranslationManager.Instance != null)
        {
            TranslationManager.Instance.SetLanguage("es");
            HideLanguageSelectionModal();
        }
    }

    private void OnPortugueseButtonPressed()
    {
        if (TranslationManager.Instance != null)
        {
            TranslationManager.Instance.SetLanguage("pt");
            HideLanguageSelectionModal();
        }
    }

    private void OnLanguageChanged(string languageCode)
    {
        // This method is called when the language is changed
        // via TranslationManager
    }
}
