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
        Assert.Equal(1, achievements.GetObtainedAchievementsCount());
        achievements.IncrementVerminKillCount(); // 10, and saves
        Assert.Equal(2, achievements.GetObtainedAchievementsCount());

        GodotHost.Boot.Start(StartTests.SrcDir(), User);
        var reloaded = AchievementManager.Instance;
        Assert.NotSame(achievements, reloaded);
        Assert.Equal((1, 10, 3), (reloaded.LevelPlayCount, reloaded.VerminKillCount, reloaded.DailyConnectionCount));
        Assert.Equal(2, reloaded.GetObtainedAchievementsCount());
    }
}
