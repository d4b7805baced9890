using Godot;
using System;

public partial class TranslationManager : Node
{
    [Signal]
    public delegate void LanguageChangedEventHandler(string languageCode);

    /// <summary>
    /// Used as a file path, not a key; the file holds only the bare language code as text.
    /// </summary>
    private const string LanguageSettingKey = "user://language";
    public static TranslationManager Instance { get; private set; }
    // Langue par défaut
    private const string DefaultLanguage = "en";
    
    /// <summary>
    /// Holds "en" until _Ready replaces it with a saved or detected code.
    /// </summary>
    public string CurrentLanguage { get; private set; } = DefaultLanguage;
    
    public override void _Ready()
    {
        Instance = this;
        LoadLanguage();
    }

    /// <summary>
    /// Traduit une clé donnée en texte pour la langue courante.
    /// </summary>
    public static string Tr(string key)
    {
        // Both branches call TranslationServer.Translate, so Tr also works before this node is
        // ready.
        if (Instance == null)
            return TranslationServer.Translate(key);

        return TranslationServer.Translate(key);
    }

    /// <summary>
    /// Change la langue courante et la sauvegarde dans les préférences.
    /// </summary>
    public void SetLanguage(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
            throw new ArgumentNullException(nameof(languageCode));

        // Same five codes as the table in GetSystemLanguage; adding a language means updating
        // both.
        var supported = new[] { DefaultLanguage, "fr", "de", "pt", "es" };
        if (Array.IndexOf(supported, languageCode) == -1)
            throw new ArgumentException($"Unsupported language code: {languageCode}");

        // The order matters: the field is set before SaveLanguage because it writes
        // CurrentLanguage, and the signal fires last so listeners see the new locale already
        // applied.
        CurrentLanguage = languageCode;
        TranslationServer.SetLocale(languageCode);
        
        SaveLanguage();
        EmitSignal(SignalName.LanguageChanged, languageCode);
    }

    public string GetSystemLanguage()
    {
        string locale = OS.GetLocale();
        // Keeps the part before the first underscore: "fr_FR" gives "fr", "pt_BR" gives "pt", and
        // an unlisted "zh_CN" gives "zh", which falls back to "en".
        string lang = locale.Split('_')[0].ToLower();

        var supported = new System.Collections.Generic.Dictionary<string, string>
        {
            { DefaultLanguage, DefaultLanguage },
            { "fr", "fr" },
            { "de", "de" },
            { "pt", "pt" },
            { "es", "es" }
        };

        return supported.ContainsKey(lang) ? lang : DefaultLanguage;
    }

    public void AutoDetectLanguage()
    {
        // A saved choice takes priority over the system locale; an empty or rejected value falls
        // through to detection.
        if (FileAccess.FileExists(LanguageSettingKey))
        {
            using var file = FileAccess.Open(LanguageSettingKey, FileAccess.ModeFlags.Read);
            if (file != null)
            {
                string savedLang = file.GetAsText().Trim();
                if (!string.IsNullOrEmpty(savedLang))
                {
                    try
                    {
                        // On success SetLanguage writes the same code back to the file and emits
                        // LanguageChanged.
                        SetLanguage(savedLang);
                        return;
                    }
                    catch { }
                }
            }
        }

        string detected = GetSystemLanguage();
        // GetSystemLanguage returns only supported codes, so this call does not throw, and it
        // saves the detected code for later launches.
        SetLanguage(detected);
    }
    
    private void LoadLanguage()
    {
        // If this read fails, AutoDetectLanguage reads the same file again before it falls back to
        // the OS locale.
        if (FileAccess.FileExists(LanguageSettingKey))
        {
            using var file = FileAccess.Open(LanguageSettingKey, FileAccess.ModeFlags.Read);
            if (file != null)
            {
                string savedLang = file.GetAsText().Trim();
                if (!string.IsNullOrEmpty(savedLang))
                {
                    try
                    {
                        SetLanguage(savedLang);
                        return;
                    }
                    catch { }
                }
            }
        }

        AutoDetectLanguage();
    }

    private void SaveLanguage()
    {
        // Opening for Write truncates, so the file holds only the current code; if Open returns
        // null, nothing is saved.
        using var file = FileAccess.Open(LanguageSettingKey, FileAccess.ModeFlags.Write);
        if (file != null)
        {
            file.StoreString(CurrentLanguage);
            file.Close();
        }
    }
}
