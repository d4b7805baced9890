/*
 * Keeps the player's achievement counters, per-achievement claim levels and daily-connection
 * reward state, and saves them as a JSON dictionary in a user save file. _Ready publishes the
 * static Instance and then loads saved data. The reward handlers credit PlayerInfoManager, advance
 * a daily counter or an achievement level, save, and refresh main-menu nodes found by absolute
 * path. Achievement goals and progress are Godot Expression strings, evaluated with this node as
 * the base instance and the achievement's level bound to exp_level.
 */
using Godot;
using Godot.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using static Godot.Time;

public partial class AchievementManager : Node
{
  /// <summary>
  /// Save overwrites this file whole and LoadData reads it back, both as one JSON dictionary.
  /// </summary>
  private const string FILE_NAME = "user://achievements-data.save";

  // Achievements Data
  public int VerminKillCount { get; set; } = 0;
  public int LevelPlayCount { get; set; } = 0;
  public int OrderCount { get; set; } = 0;
  public int UpgradeCount { get; set; } = 0;
  public int UpgradeQualityCount { get; set; } = 0;
  public int WeaponsCount { get; set; } = 0;
  /// <summary>
  /// Only the Id of each entry is saved, so SetData rebuilds these entries from the "ids" array
  /// with just Id set.
  /// </summary>
  public List<AchivementData> AchievementLevels { get; set; } = new();
  public Godot.Collections.Dictionary Time { get; set; }

  public int DailyConnectionCount { get; set; } = 0;
  /// <summary>
  /// GetData does not include this value, so it starts at 0 on every run.
  /// </summary>
  private int _unixLastConnection { get; set; } = 0;

  public int LastDailyReward { get; set; } = 0;
  
  /// <summary>
  /// Only claimed achievements have an entry, keyed by the id as a string. The value is the level
  /// reached after the latest claim.
  /// </summary>
  private System.Collections.Generic.Dictionary<string, int> _achievementLevels = new System.Collections.Generic.Dictionary<string, int>();

  /// <summary>
  /// Other code reaches this manager through this property, and it stays null until _Ready runs.
  /// </summary>
  public static AchievementManager Instance { get; set; }

  public override void _Ready()
  {
    Instance = this;
    Time = GetTimeDictFromSystem();
    LoadData();
  }

  public void Start()
  {
    var time = GetSystemUnixTime();

    // 86400 is one day in seconds. With a stored 1000, a time of 87401 updates the stamp, while
    // 87400 leaves it.
    if (time - _unixLastConnection > 86400)
    {
      _unixLastConnection = time;
    }

    UpdateModal();
  }

  public void UpdateModal()
  {
    UpdateDailyConnectionAchievements();
    UpdateAchievements();
  }

  public void UpdateDailyConnectionAchievements()
  {
    // The absolute path requires the MainMenu scene to be in the tree.
    var achievementsVbox = GetNode("/root/MainMenu/CanvasLayer/AchievementModal/DailyConnectionControl/AchievementsVBoxContainer");
    if (achievementsVbox == null)
    {
      GD.PrintErr("AchievementsVBoxContainer not found in DailyConnectionControl");
      throw new NullReferenceException("AchievementsVBoxContainer not found");
    }

    // Remove previous childs
    DeleteChildren(achievementsVbox);
    // Wraps the seven-day cycle, so the count of 7 after the seventh claim becomes 0.
    if (DailyConnectionCount >= 7)
      DailyConnectionCount = 0;
  }

  private static void DeleteChildren(Node node)
  {
    // GetChildren returns a separate array, so removing children inside the loop does not disturb
    // the iteration.
    var children = node.GetChildren();
    foreach (var child in children)
    {
      // RemoveChild detaches the node at once, so the list is empty for the rebuild in this frame,
      // while QueueFree frees the node at the end of the frame.
      node.RemoveChild(child);
      child.QueueFree();
    }
  }

  public int GetTotalObtainedAchievementsCount()
  {
    var count = 0;
    // Only the daily reward contributes to this total.
    count += GetObtainedDailyAchievementsCount();

    return count;
  }

  public int GetObtainedDailyAchievementsCount()
  {
    var count = 0;
    // At most one index can equal DailyConnectionCount, so the result is 0 or 1. With a count of
    // 3, a last reward at 100000 and a time of 186401, it returns 1.
    for (int i = 0; i < 7; i++)
    {
      bool obtained = i == DailyConnectionCount;
      obtained = obtained && ((GetSystemUnixTime() - LastDailyReward) > 86400);
      if (obtained)
        count++;
    }
    return count;
  }

  public int GetObtainedAchievementsCount()
  {
    var count = 0;
    // Returns 0 when the repository has not been created.
    var repo = AchivementRepository.Instance;
    if (repo == null)
      return count;
    var achievements = repo.FindAll();
    foreach (var achievement in achievements)
    {
      var lvl = GetAchievementLevel(achievement.Id);

      // Binding the level to exp_level lets the goal grow with each claim. A goal of exp_level*10
      // needs 10 at level 1 and 20 at level 2.
      var goal = Evaluate(achievement.Goal, ["exp_level"], [lvl]);
      var progress = Evaluate(achievement.Variable);
      // An achievement counts when its progress reaches the goal for its current level.
      if (progress >= goal)
        count++;
    }

    return count;
  }

  /// <summary>
  /// The level starts at 1 when no reward has been claimed for this id.
  /// </summary>
  private int GetAchievementLevel(int id)
  {
    return _achievementLevels.GetValueOrDefault(id.ToString(), 1);
  }

  /// <summary>
  /// Resources are credited only when PlayerInfoManager exists, but the counter, timestamp and save
  /// happen in every case.
  /// </summary>
  public void OnGetDailyAchievementReward(int coins, int diamonds, int energies)
  {
    if (PlayerInfoManager.Instance != null)
    {
      PlayerInfoManager.Instance.AddCoins(coins);
      PlayerInfoManager.Instance.AddDiamonds(diamonds);
      PlayerInfoManager.Instance.AddEnergy(energies);
      PlayerInfoManager.Instance.Save();
    }
    DailyConnectionCount++;
    // This timestamp restarts the one-day wait checked in GetObtainedDailyAchievementsCount.
    LastDailyReward = GetSystemUnixTime();

    var modal = GetNode<Control>("/root/MainMenu/CanvasLayer/AchievementModal");
    if (modal != null)
      modal.Visible = false;
    Save();
  }

  private List<T> RemoveElementsByIndices<T>(List<T> arr, List<int> indicesToRemove)
  {
    return arr.Where((_, index) => !indicesToRemove.Contains(index)).ToList();
  }

  public int GetDailyConnection()
  {
    return DailyConnectionCount;
  }

  public void CompleteDailyAchievement(int day)
  {
    DailyConnectionCount++;
  }

  /// <summary>
  /// Returns the system's current date string when the parsed input date is earlier than today.
  /// Otherwise, including when parsing fails, it returns the input unchanged.
  /// </summary>
  public string LoadAndCompareDate(string dateString)
  {
    var date = DateTime.MinValue;
    // Try to parse the date string into a DateTime object.
    if (!DateTime.TryParse(dateString, out date))
    {
      GD.Print("Error parsing the input date string.");
      return dateString;
    }

    // Get the current date string from the system.
    string currentDateString = GetDateStringFromSystem();

    // Calculate the unix time for both the input and current date strings.
    var currentUnixTime = GetUnixTimeFromDatetimeString(currentDateString);
    // The input is reduced to a yyyy-MM-dd date so its time of day is ignored. Invariant culture
    // keeps the format fixed whatever the system locale.
    var inputUnixTime = GetUnixTimeFromDatetimeString(date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));

    if (currentUnixTime > inputUnixTime)
    {
      // Update to the current date string if the condition is met.
      return currentDateString;
    }

    return dateString;
  }

  private bool IsOneDayApart(DateTime date1, DateTime date2)
  {
    int daysDifference = date2.Day - date1.Day;
    // Check if the days difference is greater than 1.
    return Math.Abs(daysDifference) > 1;
  }

  public void Save()
  {
    // Write mode truncates the existing file before the new JSON is stored.
    using var file = FileAccess.Open(FILE_NAME, FileAccess.ModeFlags.Write);
    var data = GetData();
    // Keys are sorted, with no indentation and without full float precision.
    var json = Json.Stringify(data, "", true, false);
    file.StoreString(json);
  }

  // Load the data from the file
  public void LoadData()
  {
    // When the file is missing or is not a dictionary, every field keeps its in-memory value.
    if (FileAccess.FileExists(FILE_NAME))
    {
      using (var file = FileAccess.Open(FILE_NAME, FileAccess.ModeFlags.Read))
      {
        var jsonString = file.GetAsText();
        var json = Json.ParseString(jsonString);

        if (json.VariantType == Variant.Type.Dictionary)
        {
          var data = (Dictionary)json;
          // Update data
          SetData(data);
        }
        else
        {
          GD.PrintErr("Corrupted data");
        }
      }
    }
    else
    {
      GD.PrintErr("No saved data");
    }
  }

  private Dictionary GetData()
  {
    // Levels are copied into a Godot dictionary so they serialize as a JSON object keyed by id
    // string.
    return new Dictionary()
        {
            { "vermines_kill_count", VerminKillCount },
            { "level_play_count", LevelPlayCount },
            { "order_count", OrderCount },
            { "upgrade_count", UpgradeCount },
            { "upgrade_quality_count", UpgradeQualityCount },
            {  "achievements_levels", new Dictionary() { {"ids", AchievementLevels.Select(a => a.Id).ToArray() }, {"levels", new Godot.Collections.Dictionary<string, int>(_achievementLevels) } } },
            { "last_daily_reward", LastDailyReward },
            { "daily_connection_count", DailyConnectionCount },
            { "weapons_count", WeaponsCount }
        };
  }

  /// <summary>
  /// A key the save file lacks, for example in one written before weapons_count existed, keeps
  /// its value already held in memory.
  /// </summary>
  private void SetData(Dictionary data)
  {
    VerminKillCount = (int)data.GetValueOrDefault("vermines_kill_count", VerminKillCount);
    LevelPlayCount = (int)data.GetValueOrDefault("level_play_count", LevelPlayCount);
    OrderCount = (int)data.GetValueOrDefault("order_count", OrderCount);
    UpgradeCount = (int)data.GetValueOrDefault("upgrade_count", UpgradeCount);
    UpgradeQualityCount = (int)data.GetValueOrDefault("upgrade_quality_count", UpgradeQualityCount);
    // A missing nested key falls back to an empty collection, which clears AchievementLevels and
    // _achievementLevels.
    var achievementLevels = (Godot.Collections.Dictionary)data.GetValueOrDefault("achievements_levels", new Dictionary());
    AchievementLevels = achievementLevels.GetValueOrDefault("ids", new int[0]).AsInt32Array().Select(id => new AchivementData() { Id = id }).ToList();
    _achievementLevels = achievementLevels.GetValueOrDefault("levels", new Dictionary()).AsGodotDictionary().ToDictionary(l => (string)l.Key, l => (int)l.Value);
    LastDailyReward = (int)data.GetValueOrDefault("last_daily_reward", LastDailyReward);
    DailyConnectionCount = (int)data.GetValueOrDefault("daily_connection_count", DailyConnectionCount);
    WeaponsCount = (int)data.GetValueOrDefault("weapons_count", WeaponsCount);
  }

  /// <summary>
  /// WeaponsCount and DailyConnectionCount are not reset here and are saved with their current
  /// values.
  /// </summary>
  public void ResetData()
  {
    VerminKillCount = 0;
    LevelPlayCount = 0;
    OrderCount = 0;
    UpgradeCount = 0;
    UpgradeQualityCount = 0;
    AchievementLevels.Clear();
    _achievementLevels.Clear();

    LastDailyReward = 0;

    Save();
  }

  private int GetSystemUnixTime()
  {
    // Unix seconds are truncated to int, matching the int timestamps stored in the save data.
    return (int)GetUnixTimeFromSystem();
  }

  /// <summary>
  /// The parameter order (diamonds, coins, batteries) differs from OnGetDailyAchievementReward.
  /// Unlike that method, this one keeps the modal open and refreshes the daily list and the
  /// achievement button.
  /// </summary>
  public void OnGetDailyReward(int diamonds, int coins, int batteries)
  {
    if (PlayerInfoManager.Instance != null)
    {
      PlayerInfoManager.Instance.AddCoins(coins);
      PlayerInfoManager.Instance.AddDiamonds(diamonds);
      PlayerInfoManager.Instance.AddEnergy(batteries);
      PlayerInfoManager.Instance.Save();
    }
    var modal = GetNode<Control>("/root/MainMenu/CanvasLayer/AchievementModal");
    var consumableBars = GetNode("/root/MainMenu/CanvasLayer/ConsumableBars");
    if (consumableBars != null)
      consumableBars.Call("update");

    LastDailyReward = GetSystemUnixTime();

    // Incrementing before UpdateDailyConnectionAchievements lets the seventh claim wrap to 0
    // before Save writes it.
    DailyConnectionCount++;
    UpdateDailyConnectionAchievements();
    UpdateAchievementRedHot();

    Save();
  }

  public void OnGetAchievementReward(int coins, int diamonds, int batteries, int achievementId)
  {
    if (PlayerInfoManager.Instance != null)
    {
      PlayerInfoManager.Instance.AddCoins(coins);
      PlayerInfoManager.Instance.AddDiamonds(diamonds);
      PlayerInfoManager.Instance.AddEnergy(batteries);
      PlayerInfoManager.Instance.Save();
    }
    var consumableBars = GetNode("/root/MainMenu/CanvasLayer/ConsumableBars");
    if (consumableBars != null)
      consumableBars.Call("update");

    var id = achievementId.ToString();
    if (_achievementLevels.ContainsKey(id))
    {
      _achievementLevels[id]++;
    }
    else
    {
      // A first claim stores level 2 because unclaimed achievements are treated as level 1, so
      // claiming advances the level by one.
      _achievementLevels[id] = 2;
    }


    // Saves the new level before the UI refresh.
    Save();

    UpdateAchievementRedHot();
    // Rebuilding the list shows the claimed achievement's goal for its next level.
    UpdateAchievements();
  }

  private void UpdateAchievementRedHot()
  {
    var achievementButton = GetNode("/root/MainMenu/CanvasLayer/AchievementButton");

    if (achievementButton != null)
      achievementButton.Call("update");
  }

  public void UpdateAchievements()
  {
    var achievementsVbox = GetNode("/root/MainMenu/CanvasLayer/AchievementModal/AchievementScrollContainer/VBoxContainer");
    if (achievementsVbox == null)
      return;
    DeleteChildren(achievementsVbox);

    if (AchivementRepository.Instance == null)
      return;
    var achievements = AchivementRepository.Instance.FindAll();

    if (PlayerInfoManager.Instance != null)
    {
      // Refreshed before the expressions run, so Variable expressions that read WeaponsCount see
      // the current item count.
      WeaponsCount = PlayerInfoManager.Instance.ItemsData.Count();
    }

    var achievementsControls = new Godot.Collections.Dictionary<int, Node>();

    foreach (var achievement in achievements)
    { 
      // The level becomes the exp_level variable in the goal formula.
      int lvl = GetAchievementLevel(achievement.Id);

      var goal = Evaluate(achievement.Goal, ["exp_level"], [lvl]);
      var progress = Evaluate(achievement.Variable);
      // The percentage is capped at 100 below, but no lower bound applies. A goal of 0 yields
      // Infinity, or NaN when progress is also 0, both of which then go into the sort.
      var percent = (progress * 100f / goal);
      if (percent > 100.0)
      {
        percent = 100;
      }

      // The exp_goal placeholder in the title is replaced with the goal number for the current
      // level.
      var title = achievement.Title.Replace("exp_goal", goal.ToString());
    }

    var sortedAchievements = SortAchievementsByProgress(achievementsControls);

    // Keys were inserted in rank order, so this loop adds the controls from highest to lowest
    // percent.
    foreach (var achievementControl in sortedAchievements.Values)
    {
      achievementsVbox.AddChild(achievementControl);
      achievementControl.Call("update");
    }
  }

  private Godot.Collections.Dictionary<int, Node> SortAchievementsByProgress(Godot.Collections.Dictionary<int, Node> achievementsControls)
  {
    var achievementsControlsArray = new List<KeyValuePair<int, Node>>(achievementsControls);

    // Tri du tableau en fonction du pourcentage
    achievementsControlsArray.Sort((a, b) => ((float)b.Value.Get("percent")).CompareTo((float)a.Value.Get("percent")));
    var sortedAchievements = new Godot.Collections.Dictionary<int, Node>();
    for (int i = 0; i < achievementsControlsArray.Count; i++)
    {
      // Each control is re-keyed by its rank, starting from 0.
      sortedAchievements[i] = achievementsControlsArray[i].Value;
    }
    return sortedAchievements;
  }

  private int Evaluate(string command, string[] variableNames = null, Variant[] variableValues = null)
  {
    var expression = new Expression();
    // The variable names line up by index with the values passed to Execute. A parse failure logs
    // the error text and returns 0.
    var error = expression.Parse(command, variableNames);
    if (error != Error.Ok)
    {
      GD.PushError(expression.GetErrorText());
      return 0;
    }

    // Execute the expression with the inputs and return the result.
    return (int)expression.Execute(new Godot.Collections.Array(variableValues ?? new Variant[0]), this);
  }


  public void IncrementVerminKillCount()
  {
    VerminKillCount++;
    // Every kill writes the full save file.
    Save();
  }
}
