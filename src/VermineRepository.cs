/*
 * Loads vermin definitions from a CSV resource into a dictionary keyed by id when the node is
 * ready, then builds configured enemy nodes on request. LoadVermineData maps each row to a
 * VermineStats object plus optional extras: reproduction timing, children per reproduction, custom
 * component scene names, sprite file and line. Load instantiates a shared base scene and copies
 * the stats onto it, scaling HpMax and Speed by the player's current difficulty. It then sets
 * sprite and health bar data, pushes values into child components and attaches the custom
 * component scenes. The dictionary is filled only once, during _Ready, and is read-only
 * afterwards.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.models;
using VerminSlayer2.entity.neutral.component;

public partial class VermineRepository : Node
{
    public static VermineRepository Instance { get; private set; }
    private Dictionary<int, VermineData> _vermines = new Dictionary<int, VermineData>();

    public override void _Ready()
    {
        Instance = this;
        LoadVermineData();
    }

    private void LoadVermineData()
    {
        string csvPath = "res://data/vermine_db.csv";

        // If the file cannot be opened, the error is logged and the dictionary stays empty, so
        // every later Find throws.
        using var file = FileAccess.Open(csvPath, FileAccess.ModeFlags.Read);
        if (file == null)
        {
            GD.PrintErr("Could not open CSV file: " + csvPath);
            return;
        }

        // Saltar la primera línea (encabezado)
        string header = file.GetLine();

        while (!file.EofReached())
        {
            string line = file.GetLine();
            if (string.IsNullOrEmpty(line.Trim()))
                continue;

            var values = ParseCsvLine(line);
            // At least 14 fields are required (columns 0 to 13); shorter rows are skipped
            // silently. Columns 14 to 18 are optional.
            if (values.Length < 14)
            {
                continue;
            }

            // int.Parse and float.Parse throw on a malformed cell, aborting the rest of the load.
            // Floats use the invariant culture, so the decimal separator is always a dot.
            var vermineStats = new VermineStats
            {
                Id = int.Parse(values[0]),
                VermineName = values[1].Trim('"'),
                HpMax = int.Parse(values[2]),
                Speed = float.Parse(values[3], System.Globalization.CultureInfo.InvariantCulture),
                Toxicity = float.Parse(values[4], System.Globalization.CultureInfo.InvariantCulture),
                ResBurning = int.Parse(values[5]),
                ResLighting = int.Parse(values[6]),
                ResDefencive = int.Parse(values[7]),
                ResControl = int.Parse(values[8]),
                ResToxic = int.Parse(values[9]),
                ResExplosive = int.Parse(values[10]),
                ResSlashing = int.Parse(values[11]),
            };
            // Leer altura de barra de vida si existe y está definida
            if (values.Length > 13 && float.TryParse(values[13], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var barHeight))
            {
                // When column 13 is empty or not a number, the stats keep their default height of
                // 109.
                vermineStats.HealthBarHeight = barHeight;
            }
            // Every row uses the same base scene; differences between vermin types come only from
            // the data that Load applies to the instance. Description comes from column 12.
            var vermineData = new VermineData
            {
                Scene = GD.Load<PackedScene>("res://entity/enemies/vermine_base.tscn"),
                OverrideStats = vermineStats,
                Description = values[12],
                HealthBarHeigth = vermineStats.HealthBarHeight
            };
            // Si existe la columna 15 y es válida, la asignamos
            if (values.Length > 14 && float.TryParse(values[14], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var timeToHorny))
            {
                // TimeToHorny is left unset when column 14 is missing or unparsable, and Load
                // checks HasValue before using it.
                vermineData.TimeToHorny = timeToHorny;
            }
            // Si existe la 16, es int válido y >0, configuramos children_per_reproduction
            if (values.Length > 15 && int.TryParse(values[15], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var childrenPerRep) && childrenPerRep > 0)
            {
                // Zero, negative or unparsable values keep the default from VermineData rather
                // than overriding it.
                vermineData.ChildrenPerReproduction = childrenPerRep;
            }
            // Leer columna de custom_components (17)
            if (values.Length > 16 && !string.IsNullOrWhiteSpace(values[16]))
            {
                string[] components = values[16].Split(';', StringSplitOptions.RemoveEmptyEntries);
                foreach (var comp in components)
                {
                    string trimmedComp = comp.Trim();
                    if (!string.IsNullOrEmpty(trimmedComp))
                    {
                        vermineData.CustomComponents.Add(trimmedComp);
                    }
                }
            }

            // Cargar datos de sprite personalizado (columnas 18 y 19)
            if (values.Length > 17 && !string.IsNullOrWhiteSpace(values[17]))
            {
                // Column 17 is stored trimmed; an empty cell leaves SpriteFile at its default.
                vermineData.SpriteFile = values[17].Trim();
            }
            if (values.Length > 18 && int.TryParse(values[18], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int customSpriteLine))
            {
                // Column 18 is stored only when it parses as an integer.
                vermineData.SpriteLine = customSpriteLine;
            }

            int id = int.Parse(values[0]);
            // A later row with the same id replaces the earlier one.
            _vermines[id] = vermineData;
        }
        file.Close();
    }

    // Utilidad para parsear CSV respetando comillas
    private string[] ParseCsvLine(string line)
    {
        // Same splitter as in LevelRepository: quotes toggle quoted mode and are removed, and
        // commas inside quotes stay in the field. This lets a quoted component list or description
        // contain commas.
        List<string> result = new List<string>();
        bool inQuotes = false;
        string current = "";

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            if (c == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }

            if (c == ',' && !inQuotes)
            {
                result.Add(current);
                current = "";
            }
            else
            {
                current += c;
            }
        }

        result.Add(current);
        return result.ToArray();
    }

    public VermineData Find(int id)
    {
        // Unknown ids raise a plain Exception carrying the id, not KeyNotFoundException.
        if (!_vermines.ContainsKey(id))
        {
            throw new Exception($"Vermine with ID {id} not found in repository.");
        }

        return _vermines[id];
    }

    public List<int> GetAllIds()
    {
        // Returns a new list sorted in ascending order, so callers can modify it without affecting
        // the repository.
        var ids = new List<int>(_vermines.Keys);
        ids.Sort();
        return ids;
    }

    internal Vermine Load(int vermineId)
    {
        // An unknown id throws here, before anything is instantiated.
        var vermineData = Find(vermineId);

        // Cargar la escena del enemigo
        Vermine vermine;
        try
        {
            // Instantiate<Vermine> requires the scene root to be a Vermine; any failure is
            // rethrown wrapped, with the original exception kept as the inner exception.
            vermine = vermineData.Scene.Instantiate<Vermine>();
        }
        catch (Exception ex)
        {
            throw new Exception("Error trying to instantiate mob scene", ex);
        }
        if (vermineData.OverrideStats != null)
        {
            var stats = vermineData.OverrideStats;
            vermine.Id = stats.Id;
            vermine.VermineName = stats.VermineName;
            
            // Aplicar multiplicador de dificultad en tiempo de carga
            var currentDifficulty = PlayerInfoManager.Instance?.CurrentDifficulty ?? DifficultyLevel.Normal;
            // Difficulty falls back to Normal when PlayerInfoManager has no Instance. The stored
            // stats are never modified; a scaled copy is returned, so repeated loads do not
            // compound the multipliers.
            var modifiedStats = ApplyDifficultyModifier(stats, currentDifficulty);
            
            vermine.HpMax = modifiedStats.HpMax;
            vermine.Speed = modifiedStats.Speed;
            vermine.Toxicity = modifiedStats.Toxicity;
            vermine.ResBurning = modifiedStats.ResBurning;
            vermine.ResLighting = modifiedStats.ResLighting;
            vermine.ResDefencive = modifiedStats.ResDefencive;
            vermine.ResControl = modifiedStats.ResControl;
            vermine.ResToxic = modifiedStats.ResToxic;
            vermine.ResExplosive = modifiedStats.ResExplosive;
            vermine.ResSlashing = modifiedStats.ResSlashing;
        }

        // Asignar datos de sprite personalizado
        vermine.SpriteFile = vermineData.SpriteFile;
        // The health bar height comes straight from the CSV stats and is not scaled by difficulty.
        vermine.SpriteLine = vermineData.SpriteLine;
        vermine.SetHealthBarHeight(vermineData.OverrideStats.HealthBarHeight);

        // Asignar parámetro de nodo ReproduceComponent si existe
        var reproduceNode = vermine.GetNodeOrNull<ReproduceComponent>("ReproduceComponent");
        // Only a ReproduceComponent child already present in the base scene is reached here;
        // components attached from the custom list further down are added after this step.
        if (reproduceNode != null)
        {
            reproduceNode.ChildrenPerReproduction = vermineData.ChildrenPerReproduction;
        }

        // Asignar TimeToHorny a HornyComponent si fue definido
        if (vermineData.TimeToHorny.HasValue)
        {
            // As above, this only reaches a HornyComponent in the base scene; one added from the
            // custom list gets the value at the special case below.
            var hornyNode = vermine.GetNodeOrNull<HornyComponent>("HornyComponent");
            if (hornyNode != null)
            {
                hornyNode.TimeToHorny = vermineData.TimeToHorny.Value;
            }
        }

        foreach (var compName in vermineData.CustomComponents)
        {
            // Asumimos que las escenas están guardadas con el nombre exacto dentro de res://components/
            string scenePath = "res://components/" + compName;
            var compScene = GD.Load<PackedScene>(scenePath);
            if (compScene != null)
            {
                var compInstance = compScene.Instantiate();
                
                // Caso especial: Si es HornyComponent y tenemos un TimeToHorny definido, se lo pasamos de una
                if (compInstance is HornyComponent hornyComponent && vermineData.TimeToHorny.HasValue)
                {
                    hornyComponent.TimeToHorny = vermineData.TimeToHorny.Value;
                }
                
                // The component becomes a child before the vermine is returned, so it is in place
                // by the time the caller adds the vermine to the scene tree.
                vermine.AddChild(compInstance);
            }
            else
            {
                // Any name that fails to load aborts the whole Load with an exception; the vermine
                // already instantiated is not returned.
                throw new Exception("Error could not load custom component");
            }
        }
        return vermine;
    }

    /// <summary>
    /// Aplica modificadores de dificultad a los stats del enemigo
    /// </summary>
    private static VermineStats ApplyDifficultyModifier(VermineStats stats, DifficultyLevel difficulty)
    {
        // Builds a fresh copy of every field except Description, so the cached stats stay at their
        // base values.
        var modifiedStats = new VermineStats
        {
            Id = stats.Id,
            VermineName = stats.VermineName,
            HpMax = stats.HpMax,
            Speed = stats.Speed,
            Toxicity = stats.Toxicity,
            ResBurning = stats.ResBurning,
            ResLighting = stats.ResLighting,
            ResDefencive = stats.ResDefencive,
            ResControl = stats.ResControl,
            ResToxic = stats.ResToxic,
            ResExplosive = stats.ResExplosive,
            ResSlashing = stats.ResSlashing,
            HealthBarHeight = stats.HealthBarHeight
        };

        // Aplicar multiplicadores de dificultad
        switch (difficulty)
        {
            case DifficultyLevel.Easy:
                // The int cast truncates; for example HpMax 7 becomes 7 × 0.8 = 5.6, which gives
                // 5. Speed drops to 90 percent.
                modifiedStats.HpMax = (int)(stats.HpMax * 0.8f);
                modifiedStats.Speed = stats.Speed * 0.9f;
                break;
            // Normal, and any value not listed in this switch, returns the copy unchanged.
            // Toxicity and resistances are never scaled at any difficulty.
            case DifficultyLevel.Normal:
                // Sin modificaciones
                break;
            case DifficultyLevel.Hard:
                // For example HpMax 7 becomes 8.4, which truncates to 8; Speed rises by 10
                // percent.
                modifiedStats.HpMax = (int)(stats.HpMax * 1.2f);
                modifiedStats.Speed = stats.Speed * 1.1f;
                break;
            case DifficultyLevel.Nightmare:
                // For example HpMax 7 becomes 10.5, which truncates to 10; Speed rises by 20
                // percent.
                modifiedStats.HpMax = (int)(stats.HpMax * 1.5f);
                modifiedStats.Speed = stats.Speed * 1.2f;
                break;
        }

        return modifiedStats;
    }
}
