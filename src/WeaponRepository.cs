/*
 * Reads weapon definitions from a CSV resource when the node becomes ready and keys them by id in
 * two dictionaries: one holds the PackedScene named by each row, the other the row's parsed stats.
 * The static Instance is assigned in _Ready, so it is null until then. GetWeaponInstance looks up
 * both entries for an id and instantiates the scene. It copies the stats onto the node and onto
 * whichever capability interfaces it implements, then calls Init with the player's stored quality
 * and level for that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Godot;

public partial class WeaponRepository : Node
{
        /// <summary>
        /// Assigned in _Ready, so a later WeaponRepository node replaces the reference.
        /// </summary>
        public static WeaponRepository Instance { get; private set; }
        
    
    /// <summary>
    /// Written only alongside weaponData in LoadWeaponData under the same id, so the two
    /// dictionaries hold the same keys.
    /// </summary>
    private Dictionary<int, PackedScene> weapons = new Dictionary<int, PackedScene>();
    private Dictionary<int, WeaponGenericData> weaponData = new Dictionary<int, WeaponGenericData>();
    private List<Tuple<int, PackedScene, WeaponGenericData>> weaponSceneDatas = new List<Tuple<int, PackedScene, WeaponGenericData>>();


    /// <summary>
    /// Instance is set before loading, so if LoadWeaponData throws, Instance still points at a
    /// repository holding only the rows read so far.
    /// </summary>
    public override void _Ready() {
        Instance = this;
        LoadWeaponData();
    }
    
    public int GetWeaponCount()
    {
        return this.weapons.Count;
    }
    
    /// <summary>
    /// Uses the indexer, so an unknown id throws KeyNotFoundException, whereas GetWeaponData
    /// returns null.
    /// </summary>
    public PackedScene LoadWeapon(int weaponId)
    {
        return this.weapons[weaponId];
    }

    public WeaponGenericData GetWeaponData(int weaponId) {
        return weaponData.ContainsKey(weaponId) ? weaponData[weaponId] : null;
    }

    /// <summary>
    /// Returns the live dictionary, so a caller that modifies it changes the repository's data.
    /// </summary>
    public Dictionary<int, WeaponGenericData> GetAllWeaponData() {
        return this.weaponData;
    }

    public Tuple<int, PackedScene, WeaponGenericData> GetWeaponSceneData(int weaponId) {
        if (weapons.ContainsKey(weaponId) && weaponData.ContainsKey(weaponId)) {
            return new Tuple<int, PackedScene, WeaponGenericData>(weaponId, weapons[weaponId], weaponData[weaponId]);
        }else return null;
    }
    
    
    /// <summary>
    /// An unknown id returns 0, the same value as a weapon whose preview frame is 0.
    /// </summary>
    public int GetSpriteFrameIdFromWeaponId(int weaponId) {
        if(weaponData.ContainsKey(weaponId)) {
            return weaponData[weaponId].PreviewSpriteFrame;
        }else return 0;
    }
    
    public WeaponBase GetWeaponInstance(int weaponId)
    {
        // An id missing from either dictionary throws here, before any scene is instantiated.
        var weaponSceneData = GetWeaponSceneData(weaponId) ?? throw new ArgumentNullException($"Error weaponSceneData not associate to {weaponId}");
        WeaponBase instance = weaponSceneData.Item2.Instantiate<WeaponBase>();
        var weaponGenericData = weaponSceneData.Item3;

        if (weaponGenericData != null)
        {
            instance.Id = weaponGenericData.Id;
            instance.Ammo = weaponGenericData.Ammo;
            instance.Cooldown = weaponGenericData.Cooldown;
            instance.WeaponName = weaponGenericData.Name;
            instance.Description = weaponGenericData.Description;
            instance.PreviewSpriteFrame = weaponGenericData.PreviewSpriteFrame;


            // Only damage passes through the equipment bonus; range, lifetime and speed are copied
            // unchanged.
            if (instance is IDamageable) {
                 ((IDamageable)instance).BaseDamages = EquipmentManager.Instance.ApplyDamagesBonus(weaponGenericData.BaseDamage);
            }
               
            if (instance is IRangeable) {
                ((IRangeable)instance).Range = weaponGenericData.Range;
            }
                
            instance.Cooldown = weaponGenericData.Cooldown;

            if (instance is ILifeTimeable) {     
                ((ILifeTimeable)instance).LifeTime = weaponGenericData.LifeTime;
            }

            instance.Ammo = weaponGenericData.Ammo;
            if(instance is ISpeedable) {
                ((ISpeedable)instance).Speed = weaponGenericData.Speed;
            }

            // Player progress is matched by weapon id. A weapon the player does not own is
            // initialised with quality 1 and level 1.
            var weaponData = PlayerInfoManager.Instance.ItemsData.FirstOrDefault(i => i.Id == weaponId);
            if (weaponData != null) {
                // Name, description and preview frame were already assigned above and are passed
                // to Init again.
                instance.Init(weaponData.Quality, weaponData.Level, weaponGenericData.Name, weaponGenericData.Description, weaponGenericData.PreviewSpriteFrame);
            }else {
                instance.Init(1, 1, weaponGenericData.Name, weaponGenericData.Description, weaponGenericData.PreviewSpriteFrame); // Default init if not found in player data
            }

        }
        else
        {
            throw new Exception($"Generic data not found for weapon ID: {weaponId}");
        }

        return instance;
    }

    /// <summary>
    /// The first line is read as a header and skipped. Each later row needs at least 12 fields in
    /// this order: id, scene path, name, description, frame, damage, range, lifetime, cooldown,
    /// ammo, speed and price. Extra fields are ignored.
    /// </summary>
    private void LoadWeaponData()
    {
        string filePath = "res://data/weapon_db.csv";
        using var file = FileAccess.Open(filePath, FileAccess.ModeFlags.Read);
        if (file == null)
        {
            GD.PrintErr("Could not open CSV file: " + filePath);
            return;
        }

        
        string header = file.GetLine();

       
        while (!file.EofReached())
        {
            string line = file.GetLine();
            // Blank and whitespace-only lines are skipped, as are rows with fewer than 12 fields
            // at the next check.
            if (string.IsNullOrEmpty(line.Trim())) continue; 

           
            var values = ParseCsvLine(line);
            if (values.Length < 12) continue;

            // The floats use the invariant culture, so "0.5" parses on any locale, while the
            // int.Parse calls use the current culture. A malformed number throws and stops the
            // load.
            var data = new WeaponGenericData
            {
                Id = int.Parse(values[0]),
                PackedScene = values[1].Trim('"'),
                Name = values[2].Trim('"'),
                Description = values[3].Trim('"'),
                PreviewSpriteFrame = int.Parse(values[4]),
                BaseDamage = int.Parse(values[5]),
                Range = int.Parse(values[6]),
                LifeTime = float.Parse(values[7], System.Globalization.CultureInfo.InvariantCulture),
                Cooldown = float.Parse(values[8], System.Globalization.CultureInfo.InvariantCulture),
                Ammo = int.Parse(values[9]),
                Speed = float.Parse(values[10], System.Globalization.CultureInfo.InvariantCulture),
                Price = int.Parse(values[11])
            };

            // A later row with a duplicate id overwrites the earlier one. A scene path that fails
            // to load throws, which abandons the rows after it.
            var packedScene = GD.Load<PackedScene>(data.PackedScene);
            if (packedScene != null)
            {
                weapons[data.Id] = packedScene;
                weaponData[data.Id] = data;
            }
            else
            {
                GD.PrintErr("Could not load PackedScene: " + data.PackedScene);
                throw new Exception("Could not load PackedScene: " + data.PackedScene);
            }
        }
        file.Close();
    }
    /// <summary>
    /// Splits on commas that are outside double quotes. Each quote flips the state and is dropped,
    /// so `3,"a, b",x` gives ["3", "a, b", "x"]. An empty line gives one empty field, and a
    /// trailing comma adds an empty last field.
    /// </summary>
    private string[] ParseCsvLine(string line)
    {
        var values = new List<string>();
        bool inQuotes = false;
        string current = "";

        foreach (char c in line)
        {
            if (c == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (c == ',' && !inQuotes)
            {
                values.Add(current);
                current = "";
            }
            else
            {
                current += c;
            }
        }
        values.Add(current);
        return values.ToArray();
    }
        



}
