/*
 * Reads level definitions from a CSV resource into a dictionary keyed by level id when the node
 * becomes ready, and publishes itself as Instance. Each row provides id, name and tilemap, three
 * integers passed to WavesData as diamond reward, coin reward and wave timer, and a waves cell
 * parsed by WaveChapter.FromCsvCell. An optional description and weapon reward may follow. Rows
 * are split by a quote-aware splitter that removes the quote characters, so cells containing
 * commas must be quoted. Find, FindAll and GetFinalLevel only see data after _Ready has run.
 */
using System;
using System.Collections.Generic;
using Godot;

public partial class LevelRepository : Node
{
    public static LevelRepository Instance { get; private set; }
    private Dictionary<int, LevelData> _levels = new Dictionary<int, LevelData>();
    private Dictionary<string, object> _blankOverrideStat = new Dictionary<string, object>();


    public override void _Ready()
    {
        Instance = this;
        LoadLevelData();
    }

    public LevelData Find(int id)
    {
        // An id that is not present throws KeyNotFoundException.
        return _levels[id];
    }

    public Dictionary<int, LevelData> FindAll()
    {
        return _levels;
    }

    /// <summary>
    /// With 11 rows this returns 10. That matches the highest id only when ids run from 0 to
    /// Count-1 without gaps.
    /// </summary>
    public int GetFinalLevel()
    {
        return _levels.Count - 1;
    }

    private void LoadLevelData()
    {
        string csvPath = "res://data/level_db.csv"; 

        using var file = FileAccess.Open(csvPath, FileAccess.ModeFlags.Read);
        // If the file cannot be opened, the error is logged and the dictionary stays empty, so
        // later Find calls throw.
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
            // Blank or whitespace-only lines are skipped, including an empty read at the end of
            // the file.
            if (string.IsNullOrEmpty(line.Trim()))
                continue;

            var values = ParseCsvLine(line);

            // Rows with fewer than 7 fields are dropped silently, but a malformed number in a long
            // enough row still makes int.Parse throw and stops the load.
            if (values.Length < 7)
            {
                continue;
            }

            var wavesData = new WavesData(
                WaveChapter.FromCsvCell(values[6]),
                int.Parse(values[3]),
                int.Parse(values[4]),
                int.Parse(values[5])
            );

            var level = new LevelData
            {
                Id = int.Parse(values[0]),
                Name = values[1].Trim('"'),
                TileMap = values[2].Trim('"'),
                WavesData = wavesData,
                Description = values.Length > 7 ? values[7] : ""
            };
            // Column 8 is optional; if it is missing, not a number, or zero or less, WeaponReward
            // keeps its default.
            int weaponReward = 0;
            if (values.Length > 8)
                int.TryParse(values[8], out weaponReward);
            if (weaponReward > 0)
                level.WeaponReward = weaponReward;


            // A later row with the same id overwrites the earlier one.
            _levels[int.Parse(values[0])] = level;
        }
        file.Close();
    }

    // Utilidad para parsear CSV respetando comillas
    private string[] ParseCsvLine(string line)
    {
        List<string> result = new List<string>();
        bool inQuotes = false;
        string current = "";

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            // Each quote toggles quoted mode and is itself dropped, so a,"b,c",d yields three
            // fields: a, then b,c, then d. A doubled quote toggles twice and disappears entirely.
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

        // The last field is added after the loop, so a line without commas gives one field and a
        // trailing comma gives an empty last field.
        result.Add(current);
        return result.ToArray();
    }
}
