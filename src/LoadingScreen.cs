/*
 * Shows a loading screen that loads the current level's map scene and a fixed list of effect and
 * pickup scenes, one per frame, while a progress bar and a random tip are shown. _Ready finds the
 * UI nodes, reads the level id from GameManager, picks a tip and fills the path list. After that,
 * _Process walks the list through a shared index and hands each scene to GameManager's cache. When
 * the list is done, the screen waits for any input and then switches to the master level scene.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class LoadingScreen : Node2D
{
    private ProgressBar _progressBar;
    private Label _pressKeyToStartLabel;
    private Label _loadingLabel;
    private Label _tipsLabel;

    /// <summary>
    /// Both flags are set together by OnLoadingComplete and are never cleared, so the input checks
    /// in _Process and _Input only act after loading has finished.
    /// </summary>
    private bool _isLoadingComplete = false;
    private bool _waitingForInput = false;
    /// <summary>
    /// InitializeLoading fills this list, and _currentResourceIndex walks it from 0 to Count.
    /// </summary>
    private List<string> _resourcePaths = new();
    private int _currentResourceIndex = 0;
    private float _overallProgress = 0.0f;
    /// <summary>
    /// Scenes are keyed by path, so a path listed twice is loaded only once.
    /// </summary>
    private Dictionary<string, PackedScene> _loadedResources = new();
    private int _levelId;

    public override void _Ready()
    {
        _progressBar = GetNode<ProgressBar>("CanvasLayer/LoadingBar/ProgressBar")
                       ?? throw new NullReferenceException("ProgressBar not found at 'CanvasLayer/LoadingBar/ProgressBar'");
        _pressKeyToStartLabel = GetNode<Label>("CanvasLayer/PressKeyToStartLabel") ?? throw new NullReferenceException("PressKeyToStartLabel not found");
        _loadingLabel = GetNode<Label>("CanvasLayer/LoadingLabel") ?? throw new NullReferenceException("LoadingLabel not found");
        _tipsLabel = GetNode<Label>("CanvasLayer/TipsLabel") ?? throw new NullReferenceException("TipsLabel not found at 'CanvasLayer/TipsLabel'");

        _pressKeyToStartLabel.Visible = false;

        // The level id must be read before InitializeLoading, which looks up the level by it.
        _levelId = GameManager.Instance.CurrentLevel;
        LoadRandomTip();

        InitializeLoading();
    }

    public override void _Process(double delta)
    {
        if (_isLoadingComplete && _waitingForInput)
        {
            if (Input.IsAnythingPressed())
            {
                StartLevel();
            }
            return;
        }

        // The _isLoadingComplete guard makes OnLoadingComplete run just once, not on every later
        // frame.
        if (_currentResourceIndex >= _resourcePaths.Count)
        {
            if (!_isLoadingComplete)
            {
                OnLoadingComplete();
            }
            return;
        }

        // One path is handled per frame. With 11 paths, frames 1 to 11 load indexes 0 to 10, and
        // frame 12 finishes the loading.
        var resourcePath = _resourcePaths[_currentResourceIndex];
        // A repeated path still moves the index and the bar forward, so the count stays right.
        if (_loadedResources.ContainsKey(resourcePath))
        {
            _currentResourceIndex++;
            UpdateProgress();
            return;
        }

        // The load is synchronous and reuses any cached copy. A null result throws, and the index
        // is not moved forward.
        var resourceToLoad = ResourceLoader.Load<PackedScene>(resourcePath, null, ResourceLoader.CacheMode.Reuse)
            ?? throw new NullReferenceException("Failed to load resource: " + resourcePath);

        // The scene is stored in GameManager by its path so it can be used after this screen is
        // gone.
        GameManager.Instance.CachePreloadedScene(resourcePath, resourceToLoad);
        _loadedResources[resourcePath] = resourceToLoad;

        _currentResourceIndex++;
        UpdateProgress();
    }

    public override void _Input(InputEvent @event)
    {
        // Any pressed event counts here, mouse buttons as well as keys.
        if (_waitingForInput && @event.IsPressed())
        {
            StartLevel();
        }
    }

    private void LoadRandomTip()
    {
        var tipsList = LoadTipsFromCsv();

        if (tipsList.Count > 0)
        {
            var rng = new Random();
            var randomIndex = rng.Next(tipsList.Count);

            // The index picks both the translation key and the CSV row. With 5 tips, index 3 gives
            // "tip.3" and falls back to row 3 if no translation exists.
            var tipKey = $"tip.{randomIndex}";
            string tipText = TranslationManager.Tr(tipKey);

            // A missing translation is taken to be one that comes back as the key itself or as
            // empty.
            if (tipText == tipKey || string.IsNullOrEmpty(tipText))
            {
                tipText = tipsList[randomIndex];
            }

            _tipsLabel.Text = TranslationManager.Tr("ui.tips") + " " + tipText;
        }
        else
        {
            // With no tips, only the heading is shown.
            _tipsLabel.Text = TranslationManager.Tr("ui.tips");
        }
    }

    private List<string> LoadTipsFromCsv()
    {
        var tips = new List<string>();
        String filePath = "res://data/tips_db.csv";

        var file = Godot.FileAccess.Open(filePath, Godot.FileAccess.ModeFlags.Read)
            ?? throw new NullReferenceException("Could not open CSV file: " + filePath);

        // The first line is dropped as the header row.
        file.GetLine();

        while (!file.EofReached())
        {
            var line = file.GetLine();

            if (string.IsNullOrEmpty(line.Trim()))
                continue;

            var fields = ParseCsvLine(line);
            // The tip is the second column. Rows with fewer columns, or with an empty tip, are
            // skipped.
            if (fields.Length >= 2 && !string.IsNullOrEmpty(fields[1]))
            {
                tips.Add(fields[1].Trim('"'));
            }
        }

        file.Close();
        return tips;
    }

    /// <summary>
    /// Splits on commas that are outside quotes. Quote characters only switch the in-quotes state
    /// and are dropped. For example, a,"b,c",d gives a, b,c and d. A trailing comma gives a final
    /// empty field.
    /// </summary>
    private string[] ParseCsvLine(string line)
    {
        var fields = new List<string>();
        bool inQuotes = false;
        string currentField = "";

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            if (c == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (c == ',' && !inQuotes)
            {
                fields.Add(currentField);
                currentField = "";
            }
            else
            {
                currentField += c;
            }
        }

        // The last field has no comma after it, so it is added after the loop.
        fields.Add(currentField);
        return fields.ToArray();
    }

    private void InitializeLoading()
    {
        LevelData level = LevelRepository.Instance.Find(_levelId);

        // The map scene is built from the level's TileMap name and comes first in the list.
        String mapScene = "res://scenes/levels/" + level.TileMap + ".tscn";

        _resourcePaths.Add(mapScene);

        _resourcePaths.Add("res://entity/weapons/TaserLightning.tscn");
        _resourcePaths.Add("res://entity/weapons/Gaz.tscn");
        _resourcePaths.Add("res://entity/weapons/BombeBlast.tscn");
        _resourcePaths.Add("res://entity/neutral/smoke.tscn");
        _resourcePaths.Add("res://entity/weapons/WormHoleAnimation.tscn");
        _resourcePaths.Add("res://entity/neutral/Coin.tscn");
        _resourcePaths.Add("res://entity/neutral/Diamond.tscn");
        _resourcePaths.Add("res://entity/weapons/VermineBlast.tscn");
        _resourcePaths.Add("res://entity/weapons/AtomicBombeBlast.tscn");
        _resourcePaths.Add("res://entity/neutral/health.tscn");

        // The bar starts at zero before the first frame loads anything.
        _progressBar.Update(0f);
        _loadingLabel.Text = TranslationManager.Tr("ui.loading");
    }

    private void UpdateProgress()
    {
        if (_currentResourceIndex >= _resourcePaths.Count)
        {
            _overallProgress = 1f;
        }
        else
        {
            // The index is cast to float so the division is not an integer one. For example, with 11
            // paths and 3 handled, 3/11 gives about 0.27.
            _overallProgress = (float)_currentResourceIndex / _resourcePaths.Count;
        }

        _progressBar.Update(_overallProgress);
    }

    private void OnLoadingComplete()
    {
        // Setting this flag first stops _Process from calling this method again.
        _isLoadingComplete = true;
        _overallProgress = 1.0f;
        _progressBar.Update(1.0f);
        _loadingLabel.Text = TranslationManager.Tr("ui.ready");
        _pressKeyToStartLabel.Visible = true;
        _waitingForInput = true;
    }

    private void StartLevel()
    {
        // This loads the shared master scene, not the map scene itself. The preloaded scenes are
        // reached through GameManager's cache.
        GetTree().ChangeSceneToFile("res://scenes/levels/level_master.tscn");
    }
}
