using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class PlayerInfoManager : Node
{
    /// <summary>
    /// Assigned only as the last step of _Ready, after migration, loading and weapon preloading, so
    /// it stays unset until all of that has finished.
    /// </summary>
    public static PlayerInfoManager Instance { get; private set; }
    /// <summary>
    /// Save slot in use, always 1 to 3; Save writes to it, and LoadSlot and CreateNewSlot switch
    /// it.
    /// </summary>
    public int CurrentSlotId { get; private set; } = 1;
    public VerminSlayer2.models.DifficultyLevel CurrentDifficulty { get; private set; } = VerminSlayer2.models.DifficultyLevel.Normal;
    /// <summary>
    /// PlayerUniqueId is shared across slots (reused from the first slot file that has one), while
    /// GameSaveUniqueId is a fresh GUID for each new game.
    /// </summary>
    public string PlayerUniqueId { get; private set; } = null;
    public string GameSaveUniqueId { get; private set; } = null;
    public int Level { get; private set; } = 1;
    public int Energy { get; private set; } = 0;
    public int Coins { get; private set; } = 0;
    public int Diamonds { get; private set; } = 0;
    public int ResearchCoins { get; private set; } = 0;
    public bool IsPremium { get; private set; } = false;
    public bool IntroWasPlayed { get; private set; } = false;
    /// <summary>
    /// Not part of GetData, so this flag and IsAdmin live only in memory and are lost between runs.
    /// </summary>
    public bool LastGameSucceeded { get; set; } = false;
    /// <summary>
    /// Persisted under "ask_review"; a save without that key leaves the current value in place on
    /// load.
    /// </summary>
    public int AskReview { get; private set; } = 5;
    public bool IsAdmin { get; private set; } = false;
    /// <summary>
    /// Both volume levels are saved and restored by GetData and SetData; nothing in this class
    /// applies them to the audio buses.
    /// </summary>
    public float MusicLevel { get; private set; } = 0.5f;
    public float SfxLevel { get; private set; } = 0.5f;

    /// <summary>
    /// One weapon id per equip slot, with -1 marking an empty slot; GetItemDataBySlotId indexes it
    /// with 0 to 2.
    /// </summary>
    public int[] WeaponsEquiped { get; private set; } = new int[] { -1, -1, -1 };
    public int[] VerminesKnown { get; private set; } = new int[] {};
    /// <summary>
    /// Maps a vermine type id to how many are held, from 0 up to MaxCapturedPerType; selling sets
    /// the count to 0 but keeps the key.
    /// </summary>
    public Dictionary<int, int> CapturedVermines { get; private set; } = new();
    
    /// <summary>
    /// One WeaponData per owned weapon; IsWeaponUnlocked treats having an entry as unlocked,
    /// whatever its PartCollected is.
    /// </summary>
    public List<WeaponData> ItemsData { get; private set; } = new();
    public List<PlayerLevelData> LevelsData { get; private set; } = new();
    /// <summary>
    /// Starts as a single false entry; Reset and InitializeTestData replace it with three true
    /// entries.
    /// </summary>
    public List<bool> TutorialsData { get; private set; } = new() { false };
    public EquipmentData EquipmentData { get; private set; } = new();
    
    /// <summary>
    /// Indexed by weapon id and filled by LoadWeapons; its fixed length of 15 caps how many weapons
    /// the repository may report.
    /// </summary>
    PackedScene[] WeaponScenes { get; set; } = new PackedScene[15];
    
    // Old save file (for migration in MigrateOldSaveFile; do not rename)
    private const string _oldFileName = "user://game-data.save";

    // Helper to get filename for a specific slot
    private string GetSlotFileName(int slotId)
    {
        if (slotId < 1 || slotId > 3) throw new ArgumentException($"Slot ID must be between 1 and 3, got {slotId}");
        return $"user://game-data-slot{slotId}.save";
    }

    // Intro is per profile/slot; clear when starting a new game, set when intro is played.
    public void SetIntroWasPlayed(bool value)
    {
        IntroWasPlayed = value;
    }

    public void SetIsAdmin(bool value)
    {
        IsAdmin = value;
    }

    /// <summary>
    /// Used both as the per-type capture cap in AddCapturedVermine and as the factor and divisor in
    /// SellCapturedVermines' price.
    /// </summary>
    public const int MaxCapturedPerType = 10;

    /// <summary>Weapon ID of the insect net.</summary>
    public const int InsectNetWeaponId = 12;

    public override void _Ready()
    {
        // InitializeEnergy's floor is later overwritten by the loaded file or by Reset; migration
        // must run before LoadData so a legacy save is already in slot 1 when slot 1 is read.
        InitializeEnergy();
        MigrateOldSaveFile();
        LoadData();
        InstantiateStuff();
        Instance = this;
    }

    private void InitializeEnergy()
    {
        // Raises energy to at least 50; only called from _Ready, before any slot is loaded.
        if(Energy < 50)
        {
            Energy = 50;
        }
    }

    //This function is just for testing purposes
    public void InitializeTestData()
    {
        // Adds weapons 0 to 11 on top of whatever ItemsData already holds, so an id already owned
        // gets a second entry; it also equips weapons 1, 2 and 3 and jumps to the repository's
        // final level.
        WeaponData weponData1 = new WeaponData() { Id = 0, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData2 = new WeaponData() { Id = 1, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData3 = new WeaponData() { Id = 2, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData4 = new WeaponData() { Id = 3, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData5 = new WeaponData() { Id = 4, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData6 = new WeaponData() { Id = 5, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData7 = new WeaponData() { Id = 6, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData8 = new WeaponData() { Id = 7, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData9 = new WeaponData() { Id = 8, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData10 = new WeaponData() { Id = 9, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData11 = new WeaponData() { Id = 10, Quality = 0, Level = 1, PartCollected = 1 };
        WeaponData weponData12 = new WeaponData() { Id = 11, Quality = 0, Level = 1, PartCollected = 1 };

        WeaponsEquiped[0] = 1;
        WeaponsEquiped[1] = 2;
        WeaponsEquiped[2] = 3;

        ItemsData.Add(weponData1);
        ItemsData.Add(weponData2);
        ItemsData.Add(weponData3);
        ItemsData.Add(weponData4);
        ItemsData.Add(weponData5);
        ItemsData.Add(weponData6);
        ItemsData.Add(weponData7);
        ItemsData.Add(weponData8);
        ItemsData.Add(weponData9);
        ItemsData.Add(weponData10);
        ItemsData.Add(weponData11);
        ItemsData.Add(weponData12);

        Level = LevelRepository.Instance.GetFinalLevel();

        TutorialsData = new List<bool> { true, true, true };
    }

    public void SetupAudio()
    {
        int musicBusIndex = AudioServer.GetBusIndex("Music");
        int sfxBusIndex = AudioServer.GetBusIndex("SFX");
    }

    public void Reset()
    {
        // Restores the starting profile in memory only; nothing is written until Save.
        // PlayerUniqueId, GameSaveUniqueId, CurrentDifficulty, IsPremium, the volume levels and
        // AskReview are left untouched, which CreateNewSlot relies on when it sets the IDs before
        // calling Reset.
        GD.Print("Resetting player data...");
        var weponData1 = new WeaponData() { Id = 0, Quality = 0, Level = 1, PartCollected = 1 };
        // Starting kit: weapon 0, equipped in slot 0 below, plus the insect net, which is owned
        // but not equipped.
        var weponData2 = new WeaponData() { Id = InsectNetWeaponId, Quality = 0, Level = 1, PartCollected = 1 };

        ItemsData = new List<WeaponData>
        {
            weponData1, weponData2
        };
        WeaponsEquiped = new int[] { 0, -1, -1 };
        LevelsData = new();

        // A reset profile starts at level 0, while the property's initial value is 1.
        Level = 0;
        Diamonds = 0;
        Coins = 0;
        ResearchCoins = 0;
        CapturedVermines = new();
        VerminesKnown = Array.Empty<int>();
        Energy = 50;
        IntroWasPlayed = false;
        TutorialsData = new List<bool> { true, true, true };
        
        EquipmentData = new EquipmentData();
        
        // Reloads the weapon scene cache so it matches the fresh profile.
        InstantiateStuff();
    }

    public void InstantiateStuff()
    {
        GD.Print("Instantiating player data...");
        LoadWeapons();
    }

    void LoadWeapons()
    {
        // The weapon count is asked for on each pass; each index i is a weapon id and must stay
        // below WeaponScenes' length of 15.
        for(int i = 0; i < WeaponRepository.Instance.GetWeaponCount(); i++)
        {
            WeaponScenes[i] = WeaponRepository.Instance.LoadWeapon(i);
        }
    }

    public void AddItemPart(int weaponId, int partNumber)
    {
        // Adds partNumber to the first entry with this weapon id and stops; an unknown weapon gets
        // a new entry at quality 0, level 1. Example: owning weapon 3 with 2 parts, AddItemPart(3,
        // 4) leaves 6 parts.
        foreach(var itemData in ItemsData)
        {
            if(itemData.Id == weaponId)
            {
                itemData.PartCollected += partNumber;
                return;
            }
        }

        var newItemData = new WeaponData
        {
            Id = weaponId,
            Quality = 0,
            Level = 1,
            PartCollected = partNumber
        };

        ItemsData.Add(newItemData);
    }

    void MigrateOldSaveFile()
    {
        // Copies only when the legacy file exists and slot 1 has no file, so an existing slot 1 is
        // never overwritten. The legacy file is removed only after the slot 1 file was opened for
        // writing; if that open fails the legacy file stays and the copy is tried again on the
        // next start.
        if (FileAccess.FileExists(_oldFileName) && !SlotExists(1))
        {
            var oldFile = FileAccess.Open(_oldFileName, FileAccess.ModeFlags.Read);
            if (oldFile != null)
            {
                string content = oldFile.GetAsText();
                oldFile.Close();

                var newFile = FileAccess.Open(GetSlotFileName(1), FileAccess.ModeFlags.Write);
                if (newFile != null)
                {
                    newFile.StoreString(content);
                    newFile.Close();
                    DirAccess.RemoveAbsolute(_oldFileName);
                }
            }
        }
    }

    public void Save()
    {
        // Writes the whole GetData dictionary as JSON, replacing the file of CurrentSlotId.
        string fileName = GetSlotFileName(CurrentSlotId);

        using (var file = FileAccess.Open(fileName, FileAccess.ModeFlags.Write))
        {
            string jsonData = System.Text.Json.JsonSerializer.Serialize(GetData());
        
            file.StoreString(jsonData);

            file.Close();
            
            // Upload score to Google Play Services if player is connected
            if (GooglePlayServiceManager.Instance.IsPlayerConnected())
            {
                // The uploaded score is GetScore, which is the diamond count.
                GooglePlayServiceManager.Instance.UploadScore(GetScore());
            }
        }
    }

    public void LoadData()
    {
        LoadSlot(CurrentSlotId);
    }

    public void LoadSlot(int slotId)
    {
        // Checked here as well as in GetSlotFileName so an invalid id throws before CurrentSlotId
        // changes.
        if (slotId < 1 || slotId > 3) throw new ArgumentException($"Slot ID must be between 1 and 3, got {slotId}");
        
        // CurrentSlotId switches before reading, so if the file then fails to parse or SetData
        // throws, the manager already points at this slot while holding the old data.
        CurrentSlotId = slotId;
        string fileName = GetSlotFileName(slotId);
        
        // When the file is missing, the else branch calls Reset, which leaves PlayerUniqueId,
        // GameSaveUniqueId and CurrentDifficulty at the values from the previously loaded slot.
        if (FileAccess.FileExists(fileName))
        {
            using (var file = FileAccess.Open(fileName, FileAccess.ModeFlags.Read))
            {
                string jsonData = file.GetAsText();
                // The top level parses into a dictionary whose values are JSON elements; SetData
                // re-parses each value's text into its real type.
                var data = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonData);

                file.Close();
                
                if (data != null)
                {
                    SetData(data);
                }
                else
                {
                    // A file whose JSON is a literal null deserializes to null and is reported as
                    // corruption rather than reset.
                    throw new Exception($"Corrupted data in slot {slotId}!");
                }
            }
        }
        else
        {
            // No save file for this slot - initialize empty slot (player will need to create a new game)
            // Note: Slot 1 migration is handled by migration system, not here
            Reset();
        }
    }

    /// <summary>
    /// Create a new slot for a new game. Automatically generates unique IDs.
    /// This should only be called when starting a new game, not for loading existing games.
    /// </summary>
    /// <param name="slotId">Slot ID (1-3)</param>
    /// <param name="difficulty">Difficulty level for this slot</param>
    public void CreateNewSlot(int slotId, VerminSlayer2.models.DifficultyLevel difficulty)
    {
        if (slotId < 1 || slotId > 3) throw new ArgumentException($"Slot ID must be between 1 and 3, got {slotId}");
        
        CurrentSlotId = slotId;
        // The player id is looked up before Save rewrites this slot, so an id stored in the slot's
        // previous game is still found and reused; Reset and Save then write the new IDs and
        // difficulty into a fresh file.
        CurrentDifficulty = difficulty;
        
        // Generate unique IDs for this slot
        PlayerUniqueId = GetOrGeneratePlayerUniqueId();
        // A new GUID for every created game, so a new game in the same slot never shares the
        // earlier game's save id.
        GameSaveUniqueId = System.Guid.NewGuid().ToString();
        
        // Reset game data to initialize empty slot
        Reset();
        
        // Save immediately so the slot exists with the new IDs
        Save();
    }

    /// <summary>
    /// Get existing player unique ID from any slot, or generate a new one if none exists.
    /// </summary>
    private string GetOrGeneratePlayerUniqueId()
    {
        // Check if any slot has a player unique ID
        for (int i = 1; i <= 3; i++)
        {
            // Slots are scanned from 1 to 3 and the first non-empty id wins; a slot that fails to
            // open or parse is skipped by the catch below.
            if (SlotExists(i))
            {
                string fileName = GetSlotFileName(i);
                try
                {
                    using (var file = FileAccess.Open(fileName, FileAccess.ModeFlags.Read))
                    {
                        if (file != null)
                        {
                            string jsonData = file.GetAsText();
                            var data = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonData);
                            file.Close();
                            
                            if (data != null && data.ContainsKey("player_unique_id"))
                            {
                                // A JSON string element's ToString yields the plain text without
                                // quotes.
                                string existingId = data["player_unique_id"]?.ToString();
                                if (!string.IsNullOrEmpty(existingId))
                                {
                                    // Found existing player unique ID, use it
                                    return existingId;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // If we can't read this slot, continue to next one
                    continue;
                }
            }
        }
        
        // No existing player unique ID found, generate a new one
        return System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Check if a slot has any progress (not empty/new)
    /// </summary>
    public bool SlotExists(int slotId)
    {
        // Unlike the other slot methods, an out-of-range id returns false instead of throwing.
        // Existing only means the file is present, which includes a slot just created by
        // CreateNewSlot with no progress.
        if (slotId < 1 || slotId > 3) return false;
        string fileName = GetSlotFileName(slotId);
        return FileAccess.FileExists(fileName);
    }

    /// <summary>
    /// Delete save file for a specific slot
    /// </summary>
    public void DeleteSlot(int slotId)
    {
        if (slotId < 1 || slotId > 3) throw new ArgumentException($"Slot ID must be between 1 and 3, got {slotId}");
        
        string fileName = GetSlotFileName(slotId);
        if (FileAccess.FileExists(fileName))
        {
            // Only the file is removed; if this is CurrentSlotId, the loaded data stays in memory
            // and the next Save recreates the file.
            Error error = DirAccess.RemoveAbsolute(fileName);
            if (error != Error.Ok)
            {
                throw new Exception($"Failed to delete slot {slotId} save file: {error}");
            }
        }
    }

    /// <summary>
    /// Check if any slot has reached the specified difficulty level or higher.
    /// This is used to determine if a difficulty is unlocked globally.
    /// </summary>
    /// <param name="difficulty">The difficulty level to check</param>
    /// <returns>True if any slot has reached this difficulty level or higher</returns>
    public bool HasAnySlotReachedDifficulty(VerminSlayer2.models.DifficultyLevel difficulty)
    {
        // Reads each slot from disk through GetGameSlotData, so unsaved progress in the current
        // slot is not counted and an unreadable slot counts as not reached. The comparison uses
        // the enum's numeric order, so a slot at the checked level or any higher-valued level
        // returns true.
        for (int slotId = 1; slotId <= 3; slotId++)
        {
            var slotData = GetGameSlotData(slotId);
            if (slotData != null && slotData.Difficulty >= difficulty)
            {
                return true;
            }
        }
        return false;
    }

    public WeaponData GetItemDataBySlotId(int slotId)
    {
        // slotId here is an equip slot index into WeaponsEquiped, not a save slot; an index
        // outside 0 to 2 throws, and First throws when the equipped id has no ItemsData entry.
        if(WeaponsEquiped[slotId] == -1) return null;
        return ItemsData.First(item => item.Id == WeaponsEquiped[slotId]);
    }

    public WeaponData GetItemDataByWeaponId(int weaponId)
    {
        // Throws when the weapon is not owned; GetWeaponDataByWeaponId returns null in that case
        // instead.
        return ItemsData.First(item => item.Id == weaponId);
    }

    Dictionary<string, object> GetData()
    {
        // Keys must match the ones SetData and GetGameSlotData read, spelled exactly as stored;
        // the live collections are placed in the dictionary and serialized at once by Save.
        var result = new Dictionary<string, object>  {
            { "energy", Energy },
            { "coins", Coins },
            { "level", Level },
            { "weapons_equiped", WeaponsEquiped },
            { "items_data", ItemsData },
            { "levels_data", LevelsData },
            { "tutorials_data", TutorialsData },
            { "intro_was_play", IntroWasPlayed }, 
            { "diamonds", Diamonds }, 
            { "research_coins", ResearchCoins },
            { "captured_vermines", CapturedVermines },
            { "music_level", MusicLevel},
            { "sfx_level", SfxLevel},
            { "is_premium",  IsPremium},
            { "ask_review", AskReview},
            { "vermines_known", VerminesKnown },
            {"equipment_data", EquipmentData},
            {"difficulty", (int)CurrentDifficulty},
        };
        
        // Include unique IDs if they exist
        if (!string.IsNullOrEmpty(PlayerUniqueId))
        {
            // Empty IDs are omitted; SetData then fills them in on the next load.
            result["player_unique_id"] = PlayerUniqueId;
        }
        if (!string.IsNullOrEmpty(GameSaveUniqueId))
        {
            result["game_save_unique_id"] = GameSaveUniqueId;
        }
        
        return result;
    }
    
    void SetData(Dictionary<string, object> data)
    {
        GD.Print("Setting player data from loaded data...");
        GD.Print(data);
        // The thirteen keys read without a ContainsKey check must all be present; a missing one
        // throws KeyNotFoundException out of LoadSlot.
        Energy = JsonSerializer.Deserialize<int>(data["energy"].ToString());
        Coins = JsonSerializer.Deserialize<int>(data["coins"].ToString());
        Level = JsonSerializer.Deserialize<int>(data["level"].ToString());
        WeaponsEquiped = JsonSerializer.Deserialize<int[]>(data["weapons_equiped"].ToString());
        ItemsData = JsonSerializer.Deserialize<List<WeaponData>>(data["items_data"].ToString());
        LevelsData = JsonSerializer.Deserialize<List<PlayerLevelData>>(data["levels_data"].ToString());
        TutorialsData = JsonSerializer.Deserialize<List<bool>>(data["tutorials_data"].ToString());
        // The boolean element's text is lower-cased before bool.Parse turns it back into a bool.
        IntroWasPlayed = bool.Parse(data["intro_was_play"].ToString().ToLower());
        Diamonds = JsonSerializer.Deserialize<int>(data["diamonds"].ToString());
        MusicLevel = JsonSerializer.Deserialize<float>(data["music_level"].ToString());
        SfxLevel = JsonSerializer.Deserialize<float>(data["sfx_level"].ToString());
        IsPremium = bool.Parse(data["is_premium"].ToString().ToLower());
        VerminesKnown = JsonSerializer.Deserialize<int[]>(data["vermines_known"].ToString());

        // The keys checked from here on are optional for older saves: a missing ask_review keeps
        // the current value, and the others fall back to defaults.
        if (data.ContainsKey("ask_review"))
        {
            AskReview = JsonSerializer.Deserialize<int>(data["ask_review"].ToString());
        }
        if (data.ContainsKey("equipment_data"))
        {
            EquipmentData = JsonSerializer.Deserialize<EquipmentData>(data["equipment_data"].ToString());
        }
        else
        {
            EquipmentData = new EquipmentData();
        }
        if (data.ContainsKey("research_coins"))
        {
            ResearchCoins = JsonSerializer.Deserialize<int>(data["research_coins"].ToString());
        }
        else
        {
            ResearchCoins = 0;
        }
        if (data.ContainsKey("captured_vermines"))
        {
            CapturedVermines = JsonSerializer.Deserialize<Dictionary<int, int>>(data["captured_vermines"].ToString());
        }
        else
        {
            CapturedVermines = new Dictionary<int, int>();
        }
        
        // Load difficulty
        if (data.ContainsKey("difficulty"))
        {
            CurrentDifficulty = (VerminSlayer2.models.DifficultyLevel)JsonSerializer.Deserialize<int>(data["difficulty"].ToString());
        }
        else
        {
            CurrentDifficulty = VerminSlayer2.models.DifficultyLevel.Normal; // Default
        }
        
        // Load unique IDs if they exist
        if (data.ContainsKey("player_unique_id"))
        {
            PlayerUniqueId = data["player_unique_id"]?.ToString();
        }
        else
        {
            // A save without a player id borrows one from another slot file or gets a new GUID; it
            // is only written back by the next Save.
            PlayerUniqueId = GetOrGeneratePlayerUniqueId();
        }
        
        if (data.ContainsKey("game_save_unique_id"))
        {
            GameSaveUniqueId = data["game_save_unique_id"]?.ToString();
        }
        else
        {
            // A missing save id gets a new GUID, also persisted only on the next Save.
            GameSaveUniqueId = System.Guid.NewGuid().ToString();
        }
    }

    public void LevelUp()
    {
        // No upper bound is applied here.
        Level += 1;
    }
    
    public int GetDiamonds()
    {
        return Diamonds;
    }

    public int AddDiamonds(int diamonds)
    {
        Diamonds += diamonds;
        return Diamonds;
    }

    public int SubDiamonds(int diamonds)
    {
        // No floor is applied, so the balance goes negative when more is subtracted than held;
        // callers check the balance first.
        Diamonds -= diamonds;
        return Diamonds;
    }

    public void SetDiamonds(int diamonds)
    {
        Diamonds = diamonds;
    }

    public int AddCoins(int coins)
    {
        Coins += coins;
        return Coins;
    }

    public int ConsumeEnergy(int energy)
    {
        // Clamped at zero: 30 energy minus 50 leaves 0. AddEnergy has no upper limit.
        Energy -= energy;
        if(Energy < 0)
        {
            Energy = 0;
        }

        return Energy;
    }

    public int AddEnergy(int energy)
    {
        Energy += energy;
        return Energy;
    }

    public int GetResearchCoins()
    {
        return ResearchCoins;
    }

    public int AddResearchCoins(int amount)
    {
        ResearchCoins += amount;
        return ResearchCoins;
    }

    public int SubResearchCoins(int amount)
    {
        ResearchCoins -= amount;
        // Clamped at zero: 20 research coins minus 35 leaves 0.
        if(ResearchCoins < 0)
        {
            ResearchCoins = 0;
        }

        return ResearchCoins;
    }

    /// <summary>
    /// Adds a captured vermine by type id. Returns false if that type is already at max (10).
    /// </summary>
    public bool AddCapturedVermine(int vermineId)
    {
        // Codex registration happens before the cap check, so a type becomes known even when this
        // capture is refused.
        if(!VerminesKnown.Contains(vermineId))
        {
            AddVermineToCodex(vermineId);
        }
        if (CapturedVermines.TryGetValue(vermineId, out int currentCount))
        {
            // Example: a type already at 10 returns false with the count unchanged; an unseen type
            // starts at 1.
            if (currentCount >= MaxCapturedPerType)
                return false; // Max 10 per type
            CapturedVermines[vermineId] = currentCount + 1;
        }
        else
        {
            CapturedVermines[vermineId] = 1;
        }
        return true;
    }

    public int GetCapturedVermineCount(int vermineId)
    {
        return CapturedVermines.TryGetValue(vermineId, out int count) ? count : 0;
    }

    /// <summary>
    /// Sells all captured vermines of the specific type.
    /// Amount = (capturedInSelectedType * 10) * (1 + (capturedInSelectedType / 10))
    /// </summary>
    /// <param name="vermineId">The vermine type ID to sell</param>
    /// <returns>The amount of research coins received</returns>
    public int SellCapturedVermines(int vermineId)
    {
        int count;
        // A missing type or a zero count grants nothing and returns 0.
        if (!CapturedVermines.TryGetValue(vermineId, out count) || count <= 0)
            return 0;

        // Calculate: (count * 10) * (1 + (count / 10))
        int n = MaxCapturedPerType; // 10 (max captured per type)
        float percentageBonus = count / (float)n; // count / 10
        float bonusMultiplier = 1f + percentageBonus; // 1 + (count / 10)
        // Example: 5 captured gives 5/10 = 0.5, multiplier 1.5, 5 * 10 * 1.5 = 75; a full 10 gives
        // 10 * 10 * 2 = 200. The int cast truncates any fraction.
        int amount = (int)((float)count * n * bonusMultiplier);

        // Add reward and reset count for this vermine type
        AddResearchCoins(amount);
        // The count is set to 0 rather than removed, so GetCapturedVermineCount reports 0
        // afterwards.
        CapturedVermines[vermineId] = 0;
        
        return amount;
    }

    public void ResetCapturedVermines()
    {
        // Clears only captures and the codex, in memory; weapons, currencies and levels stay, and
        // nothing is saved.
        CapturedVermines = new Dictionary<int, int>();
        VerminesKnown = Array.Empty<int>();
        GD.Print("Captured vermines and discovered vermines data has been reset.");
    }
    public int GetScore()
    {
        // Diamonds double as the leaderboard score that Save uploads.
        return Diamonds;
    }
    public WeaponData GetWeaponDataByWeaponId(int weaponId)
    {
        // Returns null when the weapon is not owned, unlike GetItemDataByWeaponId.
        foreach (var item in ItemsData)
        {
            if(item.Id == weaponId)
            {
                return item;
            }
        }
        return null;
    }

    public void WeaponDataLevelUp(int weaponId)
    {
        // Every entry with this id is raised, with no upper bound; an unknown id changes nothing.
        foreach (var item in ItemsData)
        {
            if (item.Id == weaponId)
            {
                item.Level = item.Level + 1;
            }
        }
    }

    public void WeaponDataQualityUp(int weaponId)
    {
        // Same rule as WeaponDataLevelUp, applied to Quality.
        foreach (var item in ItemsData)
        {
            if (item.Id == weaponId)
            {
                item.Quality = item.Quality + 1;
            }
        }
    }

    public void AddLoots(List<int> loots)
    {
        foreach (var loot in loots)
        {
            // A loot value of 0 is skipped, so weapon id 0 never gains parts through this method,
            // although AddLoot itself accepts 0.
            if(loot == 0) continue;
            AddLoot(loot);
        }
    }

    public void AddLoot(int loot)
    {
        // Verificar si el weaponId ya existe en ItemsData
        foreach (var item in ItemsData)
        {
            // Same rule as AddItemPart with exactly one part: an existing entry gains one,
            // otherwise a new entry starts with one.
            if (item.Id == loot)
            {
                // Si existe, incrementar PartCollected
                item.PartCollected += 1;
                return;
            }
        }
        
        // Si no existe, crear un nuevo WeaponData con PartCollected = 1
        var newWeaponData = new WeaponData
        {
            Id = loot,
            Quality = 0,
            Level = 1,
            PartCollected = 1
        };
        ItemsData.Add(newWeaponData);
    }

    internal void SubCoins(int cost)
    {
        // No floor is applied; coins can go negative.
        Coins -= cost;
    }

    internal bool IsWeaponUnlocked(int weaponId)
    {
        foreach (var item in ItemsData)
        {
            // Ownership alone counts, so an entry with zero parts still reports unlocked.
            if (item.Id == weaponId)
            {
                return true;
            }
        }

        return false;
    }

    internal void UpdateLevelData(PlayerLevelData levelData)
    {
        // Entries are matched by LevelId and only the star count is merged, keeping the higher
        // value. Example: stored 2, new 3 gives 3; stored 3, new 1 stays 3. An unseen level stores
        // the given object itself.
        PlayerLevelData playerLevel = LevelsData.FirstOrDefault(ld => ld.LevelId == levelData.LevelId);
        //Si ya existe el nivel...
        if (playerLevel != null)
        {
            playerLevel.StarsEarned = playerLevel.StarsEarned < levelData.StarsEarned ? levelData.StarsEarned : playerLevel.StarsEarned;
        }
        else
        {
            //Si no existe el nivel, se añade el nuevo nivel
            LevelsData.Add(levelData);
        }
    }

    internal void AddVermineToCodex(object vermineId)
    {
        // Appends without a duplicate check, so callers test Contains first as AddCapturedVermine
        // does; Convert.ToInt32 throws for ids it cannot convert.
        VerminesKnown = VerminesKnown.Append(Convert.ToInt32(vermineId)).ToArray();
    }

    public void UnlockAllVermines()
    {
        var allVermineIds = VermineRepository.Instance.GetAllIds();
        
        foreach (var vermineId in allVermineIds)
        {
            // Only missing ids are appended, so existing entries keep their order and no id
            // appears twice from this loop.
            if (!VerminesKnown.Contains(vermineId))
            {
                VerminesKnown = VerminesKnown.Append(vermineId).ToArray();
            }
        }
    }

    /// <summary>
    /// Get slot data for a specific slot without loading it into memory.
    /// Returns null if slot doesn't exist.
    /// </summary>
    public VerminSlayer2.models.GameSlotData GetGameSlotData(int slotId)
    {
        // Reads the file on its own and leaves the loaded slot and CurrentSlotId unchanged.
        if (slotId < 1 || slotId > 3) return null;
        if (!SlotExists(slotId)) return null;

        string fileName = GetSlotFileName(slotId);
        try
        {
            using (var file = FileAccess.Open(fileName, FileAccess.ModeFlags.Read))
            {
                string jsonData = file.GetAsText();
                var data = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonData);
                file.Close();

                if (data == null) return null;

                // Extract difficulty (default to Normal if not present for backward compatibility)
                VerminSlayer2.models.DifficultyLevel difficulty = VerminSlayer2.models.DifficultyLevel.Normal;
                if (data.ContainsKey("difficulty"))
                {
                    // A save without difficulty is summarised as Normal.
                    difficulty = (VerminSlayer2.models.DifficultyLevel)System.Text.Json.JsonSerializer.Deserialize<int>(data["difficulty"].ToString());
                }
                
                // level, coins and levels_data are required here; research_coins is optional and
                // defaults to 0.
                int level = System.Text.Json.JsonSerializer.Deserialize<int>(data["level"].ToString());
                int coins = System.Text.Json.JsonSerializer.Deserialize<int>(data["coins"].ToString());
                int researchCoins = 0;
                if (data.ContainsKey("research_coins"))
                {
                    researchCoins = System.Text.Json.JsonSerializer.Deserialize<int>(data["research_coins"].ToString());
                }

                // Calculate stars collected from levels_data
                var levelsData = System.Text.Json.JsonSerializer.Deserialize<List<PlayerLevelData>>(data["levels_data"].ToString());
                // Stars are summed across stored levels: levels with 3, 2 and 1 stars give 6.
                int stars = levelsData != null ? levelsData.Sum(ld => ld.StarsEarned) : 0;

                return new VerminSlayer2.models.GameSlotData
                {
                    SlotId = slotId,
                    Difficulty = difficulty,
                    PlayerLevel = level,
                    Coins = coins,
                    StarsCollected = stars,
                    ResearchCoins = researchCoins
                };
            }
        }
        catch
        {
            // Any failure, such as bad JSON or a missing required key, makes the slot report no
            // summary, the same as an absent file.
            return null;
        }
    }
}
