/*
 * Loads the game's real data files through a fresh start and checks that levels, vermines,
 * weapons, tips and translations read as the code using them expects. Each test reads from the
 * repository singletons, and the admin test calls a screen handler directly on a Label made in
 * code.
 */
using Godot;

namespace Game.Tests;

/// <summary>The data files read through the repositories and screens that read them, as the start joins them.</summary>
public sealed class DataTests : Started
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test runs after its own Start.
    /// </summary>
    public DataTests() => Start();

    [Fact]
    public void Levels_load_with_their_rewards_and_wave_chapters_of_known_vermines()
    {
        var levels = LevelRepository.Instance.FindAll();
        // Level ids run from 0 without gaps, and the final level is the highest of them.
        Assert.Equal(Enumerable.Range(0, levels.Count), levels.Keys.Order());
        Assert.Equal(levels.Count - 1, LevelRepository.Instance.GetFinalLevel());
        Assert.True(LevelRepository.Instance.GetFinalLevel() > 20); // both parts of the main map

        var level = LevelRepository.Instance.Find(1);
        Assert.Equal(("Town 2", "level_1", 1), (level.Name, level.TileMap, level.WeaponReward));
        Assert.Equal((1, 120, 30f), (level.WavesData.DiamondReward, level.WavesData.CoinReward, level.WavesData.WaveTimer));
        // Each wave chapter is written as vermineId:count pairs, so level 1 has three chapters and
        // the last one holds two groups.
        var chapters = level.WavesData.WaveChapters.Select(c => string.Join(",", c.VermineGroups.Select(g => $"{g.VermineId}:{g.Count}")));
        Assert.Equal(new[] { "1:3", "0:4", "1:5,0:3" }, chapters);

        foreach (var l in levels.Values)
        {
            Assert.NotEmpty(l.WavesData.WaveChapters);
            foreach (var group in l.WavesData.WaveChapters.SelectMany(c => c.VermineGroups))
                Assert.NotNull(VermineRepository.Instance.Find(group.VermineId)); // throws for an unknown id
            Assert.InRange(l.WeaponReward, 0, 14);
        }
    }

    [Fact]
    public void Vermines_load_with_their_stats_and_optional_columns()
    {
        var ids = VermineRepository.Instance.GetAllIds();
        // Vermine ids run from 0 to Count - 1 with no gaps, which is why Find(ids.Count) below
        // throws.
        Assert.Equal(Enumerable.Range(0, ids.Count), ids);
        Assert.Contains(23, ids); // WaveManager spawns 21, 22 and 23

        var roach = VermineRepository.Instance.Find(2);
        var s = roach.OverrideStats;
        Assert.Equal(("Cockroach", 40, 1.1f, 0.8f, 60), (s.VermineName, s.HpMax, s.Speed, s.Toxicity, s.ResToxic));
        Assert.Equal(("Hard to crush and loves dirt.", 90f, 12f, 2, 2), (roach.Description, roach.HealthBarHeigth, roach.TimeToHorny, roach.ChildrenPerReproduction, roach.SpriteLine));
        // Empty optional columns keep the defaults.
        var golden = VermineRepository.Instance.Find(21);
        Assert.Equal((null, 1, 21), (golden.TimeToHorny, golden.ChildrenPerReproduction, golden.SpriteLine));
        // Assert.Throws requires the exact type, so Find must throw a plain Exception and not a
        // subclass.
        Assert.Throws<Exception>(() => VermineRepository.Instance.Find(ids.Count));
    }

    [Fact]
    public void Weapon_catalog_load_stops_at_the_first_row_whose_scene_is_not_written()
    {
        Assert.Contains("Could not load PackedScene: res://entity/weapons/Bombe.tscn", Log);
        Assert.DoesNotContain("Blade.tscn", Log); // row 2's scene is never asked for
        // Loading stopped at the first row, so the catalogue holds no weapons and asking for index
        // 0 gives null rather than throwing.
        Assert.Equal(0, WeaponRepository.Instance.GetWeaponCount());
        Assert.Null(WeaponRepository.Instance.GetWeaponData(0));
    }

    [Fact]
    public void Admin_lists_the_tips_and_each_has_its_translation_key()
    {
        var admin = new Admin { OutputTips = new Label() };
        admin.Call("OnTestTipsDbButtonPressed"); // connected by name in the admin scene
        var lines = admin.OutputTips.Text.Split('\n');
        // The first output line reports the count. The tips start at the fifth line, each shown as
        // its index followed by the translated tip.N text.
        Assert.Equal("Success: Loaded 5 tip(s) from tips_db.csv", lines[0]);
        for (int i = 0; i < 5; i++)
            Assert.Equal($"[{i}] {TranslationManager.Tr($"tip.{i}")}", lines[4 + i]);
    }

    [Fact]
    public void Translations_give_english_text_and_other_languages_fall_back_to_it()
    {
        TranslationManager.Instance.SetLanguage("en");
        Assert.Equal("Level", TranslationManager.Tr("menu.level"));
        foreach (var id in VermineRepository.Instance.GetAllIds())
            Assert.NotEqual($"vermine.{id}.name", TranslationManager.Tr($"vermine.{id}.name"));
        TranslationManager.Instance.SetLanguage("fr");
        Assert.Equal("Level", TranslationManager.Tr("menu.level"));
        // Under fr, a key with English text returns that text, and a key that nothing defines
        // comes back unchanged.
        Assert.Equal("no.such.key", TranslationManager.Tr("no.such.key"));
    }
}
