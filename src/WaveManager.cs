/*
 * Runs the waves of a level. Init gathers its dependencies, splits the level's diamond and coin
 * totals at random across the wave chapters, and spawns the first wave. Each SpawnWave raises
 * NextWave, which Init wires to LevelManager.OnNextWave. It then places the current chapter's
 * vermine groups, plus zero to four special vermines, on ground cells without walls under
 * MobManager, advances _waveIndex and refreshes the UI wave bar. StartNextWave starts
 * NextWaveTimer and shows its countdown; OnNextWaveTimerTimeout hides the countdown and spawns the
 * next wave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Godot;
using Godot.Collections;


public partial class WaveManager : Node
{
    /// <summary>
    /// Raised by every SpawnWave that gets past its guards, before any vermine of that wave is
    /// added.
    /// </summary>
    [Signal]
    public delegate void NextWaveEventHandler(); 

    private MobManager _mobManager;
    private Timer _nextWaveTimer;
    private UIControl _uiControl;
    private LevelManager _levelManager;
    private TileMapContainer _tileMap;

    /// <summary>
    /// Set only by Init; SpawnWave throws while it is false.
    /// </summary>
    private bool _isInit = false;
    /// <summary>
    /// Index of the next chapter to spawn; after the last spawn it equals the chapter count, which
    /// is what IsLastWave tests.
    /// </summary>
    int _waveIndex = 0;

    /// <summary>
    /// One entry per wave chapter, in chapter order, each holding its random share of diamonds and
    /// coins; its Count is the wave total.
    /// </summary>
    List<WaveChapterReward> _wavesChapterRewards = new List<WaveChapterReward>();

    // Liste des IDs des vermines spéciales à ajouter
    private static readonly int[] SpecialVermineIds = { 21, 22, 23 };

    public override void _Ready()
    {
        _mobManager = GetNode<MobManager>("/root/Level/MobManager") ?? throw new NullReferenceException("MobManager node introuvable via le chemin '/root/Level/MobManager'.");
        _nextWaveTimer = GetNode<Timer>("NextWaveTimer") ?? throw new NullReferenceException("NextWaveTimer node introuvable via le chemin 'NextWaveTimer'.");
    }

    /// <summary>
    /// Wires the signal, raises the init flag, builds the reward split, and spawns wave 0 right
    /// away.
    /// </summary>
    public void Init(TileMapContainer tileMap, WavesData wavesData)
    {
        _levelManager = GetNode<LevelManager>("/root/Level") ?? throw new NullReferenceException("LevelManager node introuvable via le chemin '../LevelManager'.");
        _uiControl = GetNode<UIControl>("../CanvasLayer/UIControl") ?? throw new NullReferenceException("UIControl node introuvable via le chemin '../CanvasLayer/UIControl'.");
        
        _tileMap = tileMap;
        
        // Connect to event
        this.NextWave += _levelManager.OnNextWave;

        

        // Has to be set before the SpawnWave call below, or that call throws.
        _isInit = true;

        _wavesChapterRewards = RepartRewards(wavesData.DiamondReward, wavesData.CoinReward, wavesData.WaveChapters).ToList();

        SpawnWave();
    }

    private void UpdateWaveBar()
    {
        // Shows the number of spawned waves against the total number of waves.
        _uiControl.UpdateWaveBar(_waveIndex, GetWaveCount());
    }    

    /// <summary>
    /// Starts every chapter at zero, then drops each diamond and each coin one by one on a
    /// uniformly random chapter. The totals are kept exactly but the shares vary: three diamonds
    /// over two chapters can end as 3/0, 2/1, 1/2 or 0/3.
    /// </summary>
    public IEnumerable<WaveChapterReward> RepartRewards(int diamonds, int coins, IEnumerable<WaveChapter> waveChapters)
    {
        var waveChapterRewards = new List<WaveChapterReward>();
        foreach (var waveChapter in waveChapters)
        {
            var waveReward = new WaveChapterReward{WaveChapter = waveChapter};
            waveChapterRewards.Add(waveReward);
        }

        var rng = new Random();
        for(int i = 0; i < diamonds; i++) 
        {
            int index = rng.Next(waveChapters.Count());
            waveChapterRewards[index].Diamonds += 1;
        }
        for(int i = 0; i < coins; i++)
        {
            int index = rng.Next(waveChapters.Count());
            waveChapterRewards[index].Coins += 1;
        }
        return waveChapterRewards;
    }

    public int GetCurrentWave() { 
        return _waveIndex;
    }

    public int GetTotalWave() {
        return _wavesChapterRewards.Count;
    }

    /// <summary>
    /// Returns without advancing the index while the party isn't running or once every chapter has
    /// spawned.
    /// </summary>
    public void SpawnWave()
    {
        if(!_isInit) {
            throw new Exception("Error trying to spawn wave before wavemanager initialization");
        }
        if(!_levelManager.IsPartyRunning()) return;
        // With three chapters, indexes 3 and above return here, so nothing spawns until
        // ResetWaveIndex.
        if(_waveIndex > _wavesChapterRewards.Count - 1) return;

        // Read once and shared by every group and every special vermine of this wave as candidate
        // spawn spots.
        var groundCells = _tileMap.GetGround().GetUsedCells();

        EmitSignalNextWave();

        var waveChapterReward = _wavesChapterRewards[_waveIndex];



        foreach(var waveGroup in waveChapterReward.WaveChapter.VermineGroups) {
            InstanciateVermineGroup(groundCells, waveChapterReward, waveGroup);
        }

        // Spawn special Vermines
        SpawnSpecialVermines(groundCells);

        this._waveIndex += 1;
    
        UpdateWaveBar();
    }

    /// <summary>
    /// Builds all of the group's vermines and sets their rewards first, and only then adds them to
    /// MobManager and connects their signals.
    /// </summary>
    public void InstanciateVermineGroup(Godot.Collections.Array<Godot.Vector2I> groundCells, WaveChapterReward waveChapterReward, WaveVermineGroup waveGroup) {

        List<Vermine> vermines = new List<Vermine>();

        for(int i = 0; i < waveGroup.Count; i++) 
            {
                Vermine vermine = VermineRepository.Instance.Load(waveGroup.VermineId);
                vermine.Init(1);

                Vector2I randomPosition;
                bool isFree = false;
                do
                {
                    // A source id of -1 on the wall layer means no wall tile, so the loop rerolls
                    // until it lands on an open cell; two vermines can still draw the same cell.
                    int index = new Random().Next(groundCells.Count);
                    randomPosition = groundCells[index];

                    int wallId = _tileMap.GetWalls().GetCellSourceId(randomPosition);
                    isFree = wallId == -1;

                }while(!isFree);   

                       
                vermine.Position = _tileMap.GetGround().MapToLocal(randomPosition);
                vermines.Add(vermine);
            }

            Random rng = new Random();
            // With n groups in the chapter, this group hands out every n-th of the chapter's coins
            // and diamonds, so the chapter's totals are kept.
            var chapterGroups = waveChapterReward.WaveChapter.VermineGroups.ToList();
            // Worked example: with two groups and five coins, group 0 takes i = 0, 2, 4 (three
            // coins) and group 1 takes i = 1, 3 (two coins).
            int groupIndex = chapterGroups.IndexOf(waveGroup);
            // Add coins
            for(int i = groupIndex; i < waveChapterReward.Coins; i += chapterGroups.Count)
            {
                // Each of this group's coins goes to a random creature of the group.
                int index = rng.Next(vermines.Count);
                vermines[index].Coins += 1;
            }
            // Add diamonds
            for(int i = groupIndex; i < waveChapterReward.Diamonds; i += chapterGroups.Count)
            {
                int index = rng.Next(vermines.Count);
                vermines[index].Diamonds += 1;
            }

            // Added only after the coins and diamonds are set.
            foreach(var vermine in vermines) 
            {
                _mobManager.AddChild(vermine);
                vermine.ConnectSignals();
            }
    }
    
    /// <summary>
    /// Next(0, 5) excludes 5, so zero to four vermines are added, each of a random special id. They
    /// are placed the same way as group vermines and get no chapter coins or diamonds here.
    /// </summary>
    private void SpawnSpecialVermines(Godot.Collections.Array<Vector2I> groundCells)
    {
        // Vérifier que SpecialVermineIds n'est pas vide
        if (SpecialVermineIds.Length == 0)
        {
            return;
        }

        var rng = new Random();

        // Déterminer aléatoirement combien de vermines spéciales doivent être ajoutées (0 à 4)
        int numberOfSpecialVermines = rng.Next(0, 5);  // 0 à 4 vermines spéciales

        // Ajouter les vermines spéciales
        for(int i = 0; i < numberOfSpecialVermines; i++)
        {
            // Choisir une vermine spéciale aléatoirement dans la liste
            int randomVermineId = SpecialVermineIds[rng.Next(SpecialVermineIds.Length)];

            Vermine specialVermine = VermineRepository.Instance.Load(randomVermineId);
            specialVermine.Init(1);

            // Choisir une position aléatoire pour la vermine spéciale
            Vector2I randomPosition;
            bool isFree = false;
            do
            {
                int index = rng.Next(groundCells.Count);
                randomPosition = groundCells[index];

                int wallId = _tileMap.GetWalls().GetCellSourceId(randomPosition);
                isFree = wallId == -1;

            } while(!isFree);   // Vérifier si la position est libre

            // Ajouter la position à la vermine spéciale
            specialVermine.Position = _tileMap.GetGround().MapToLocal(randomPosition);

            // Ajouter la vermine spéciale à la scène
            _mobManager.AddChild(specialVermine);

            // Connecter les signaux de la vermine spéciale
            specialVermine.ConnectSignals();
        }
    }



    private void OnMobSpawn()
    {

    }

    /// <summary>
    /// Each key is taken as a property name. Get only probes that the property exists, and the
    /// assert fires in debug builds if it throws. Set still runs either way.
    /// </summary>
    private Vermine OverrideStats(Vermine instance, System.Collections.Generic.Dictionary<string, object> stats)
    {
        foreach(var entry in stats) {
            try {
                instance.Get(entry.Key);
            }
            catch {
                Debug.Assert(false, $"Property {entry.Key} not found on instance");
            }
            instance.Set(entry.Key, Variant.From(entry.Value));
        }
        return instance;
    }

    /// <summary>
    /// Stops only the countdown; _waveIndex and vermines already spawned stay as they are.
    /// </summary>
    public void Stop() 
    {
        _nextWaveTimer.Stop();
    }

    public int GetWaveIndex()
    {
        return this._waveIndex;
    }

    public int GetWaveCount()
    {
        return this._wavesChapterRewards.Count;
    }

    /// <summary>
    /// True once the final chapter has spawned, and also before any spawn when there are no
    /// chapters.
    /// </summary>
    public bool IsLastWave() {
        return this._waveIndex == this._wavesChapterRewards.Count;
    }

    public void ResetWaveIndex()
    {
        this._waveIndex = 0;
    }

    /// <summary>
    /// Wraps back to chapter 0 after the last wave, so the waves repeat in a loop, then starts the
    /// countdown.
    /// </summary>
    public void StartNextWaveLoop()
    {
        if(IsLastWave()) {
            ResetWaveIndex();
        }
        StartNextWave();
    }

    public void StartNextWave()
    {
        _nextWaveTimer.Start();
        // Read right after Start, so the UI gets the full wait time.
        _uiControl.ShowNextWaveTimer(_nextWaveTimer.TimeLeft);
    }

    /// <summary>
    /// Spawns without hiding the countdown or stopping the timer.
    /// </summary>
    private void OnWaveTimerTimeout()
    {
        this.SpawnWave();
    }

    private void OnNextWaveTimerTimeout()
    {
        this._uiControl.HideNextWaveTimer();
        // Stopping here keeps a repeating timer from firing again before StartNextWave restarts
        // it.
        this._nextWaveTimer.Stop();
        this.SpawnWave();
    }

}
