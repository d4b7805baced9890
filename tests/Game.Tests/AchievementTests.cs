/*
 * Checks the achievement counters and levels through AchievementManager. The game is rebooted with
 * the same user folder to see which values were saved and read back.
 */
namespace Game.Tests;

public sealed class AchievementTests : Started
{
    [Fact]
    public void An_achievement_counts_once_its_goal_is_met_and_the_counters_survive_a_new_start()
    {
        GodotHost.Boot.Start(StartTests.SrcDir(), User);
        var achievements = AchievementManager.Instance;
        Assert.Equal(0, achievements.GetObtainedAchievementsCount());

        achievements.LevelPlayCount = 1;   // goal of "Finish exp_goal level" at level 1: 1
        achievements.VerminKillCount = 9;  // goal of "Kill exp_goal vermines" at level 1: 10
        achievements.DailyConnectionCount = 3;
        // With LevelPlayCount 1 and VerminKillCount 9, only the level goal is met;
        // DailyConnectionCount plays no part in this count.
        Assert.Equal(1, achievements.GetObtainedAchievementsCount());
        achievements.IncrementVerminKillCount(); // 10, and saves
        Assert.Equal(2, achievements.GetObtainedAchievementsCount());

        GodotHost.Boot.Start(StartTests.SrcDir(), User);
        var reloaded = AchievementManager.Instance;
        // The second boot made a new manager, so these values can only come from the save written
        // by IncrementVerminKillCount.
        Assert.NotSame(achievements, reloaded);
        Assert.Equal((1, 10, 3), (reloaded.LevelPlayCount, reloaded.VerminKillCount, reloaded.DailyConnectionCount));
        Assert.Equal(2, reloaded.GetObtainedAchievementsCount());
    }

    [Fact]
    public void Find_gives_the_achievement_of_that_id()
    {
        Start();
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 1, 2, 3, 4 }.Select(id => AchivementRepository.Instance.Find(id).Id));
    }

    [Fact]
    public void A_claimed_reward_raises_the_goal_and_its_level_survives_a_new_start()
    {
        Start();
        var achievements = AchievementManager.Instance;
        achievements.LevelPlayCount = 1;   // goal of "Finish exp_goal level" at level 1: 1
        Assert.Equal(1, achievements.GetObtainedAchievementsCount());
        achievements.OnGetAchievementReward(0, 0, 0, 1); // level 2: goal 2
        // After the claim, the goal of 2 is above LevelPlayCount 1, so nothing counts as obtained.
        Assert.Equal(0, achievements.GetObtainedAchievementsCount());

        Start();
        Assert.Equal(0, AchievementManager.Instance.GetObtainedAchievementsCount());
    }

    [Fact]
    public void The_daily_achievement_reward_grants_its_coins_diamonds_and_energy()
    {
        Start();
        var player = PlayerInfoManager.Instance;
        var before = (player.Coins, player.Diamonds, player.Energy);
        AchievementManager.Instance.OnGetDailyAchievementReward(100, 5, 3);
        // Each amount is added exactly once to the player's totals, whatever they were before.
        Assert.Equal((before.Coins + 100, before.Diamonds + 5, before.Energy + 3), (player.Coins, player.Diamonds, player.Energy));
    }

    [Fact]
    public void A_save_written_before_a_key_existed_loads_with_that_key_at_its_default()
    {
        // The save has no key for the weapons count, yet it still loads: the keys present are read
        // and WeaponsCount starts at 0.
        Start(("achievements-data.save", """{"vermines_kill_count": 10, "level_play_count": 2, "order_count": 0, "upgrade_count": 0, "upgrade_quality_count": 0, "achievements_levels": {"ids": []}, "last_daily_reward": 0, "daily_connection_count": 3}"""));
        var achievements = AchievementManager.Instance;
        Assert.Equal((10, 2, 3, 0), (achievements.VerminKillCount, achievements.LevelPlayCount, achievements.DailyConnectionCount, achievements.WeaponsCount));
    }
}
