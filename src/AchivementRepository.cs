/*
 * Builds a fixed list of four achievement definitions in the constructor and exposes it through a
 * static Instance. Instance is set in _Ready. Each entry pairs a title containing exp_goal with a
 * counter name (Variable) and a Goal expression written in terms of exp_level, plus coin, diamond
 * and energy rewards. Lookups index the list by position rather than searching it.
 */
using System.Collections.Generic;
using Godot;

public partial class AchivementRepository : Node
{
    /// <summary>
    /// Instance stays null until Godot calls _Ready on this node, so reading it earlier gives null.
    /// </summary>
    public static AchivementRepository Instance { get; private set; }
    private List<AchivementData> _achivements = new List<AchivementData>();

    public AchivementRepository()
    {
        // Ids must equal list position plus one, because Find subtracts one and indexes directly;
        // inserting an entry out of order would make Find return the wrong achievement.
        _achivements.Add(new AchivementData
        {
            Id = 1,
            Title = "Finish exp_goal level",
            Variable = "LevelPlayCount",
            Goal = "exp_level",
            CoinsReward = 500,
            DiamondsReward = 90,
            EnergyReward = 20
        });
        _achivements.Add(new AchivementData
        {
            Id = 2,
            Title = "Kill exp_goal vermines",
            Variable = "VerminKillCount",
            Goal = "exp_level * exp_level * 10",
            CoinsReward = 1000,
            DiamondsReward = 90,
            EnergyReward = 20
        });
        _achivements.Add(new AchivementData
        {
            Id = 3,
            Title = "Upgrade weapons exp_goal times",
            Variable = "UpgradeCount",
            Goal = "exp_level * exp_level",
            CoinsReward = 1000,
            DiamondsReward = 90,
            EnergyReward = 20
        });
        _achivements.Add(new AchivementData
        {
            Id = 4,
            Title = "Buy exp_goal weapons from the market",
            Variable = "WeaponsCount",
            Goal = "exp_level",
            CoinsReward = 1000,
            DiamondsReward = 90,
            EnergyReward = 20
        });
    }

    public override void _Ready()
    {
        Instance = this;
    }

    /// <summary>
    /// Id 1 maps to index 0 and id 4 to index 3; any id outside 1..4 throws
    /// ArgumentOutOfRangeException instead of returning null.
    /// </summary>
    public AchivementData Find(int id)
    {
        return _achivements[id - 1];
    }

    public List<AchivementData> FindAll()
    {
        // Returns the internal list itself, so any change a caller makes to it changes the
        // repository's data.
        return _achivements;
    }
}
