/*
 * Works on PlayerInfoManager's save slots 1 to 3, each kept as game-data-slotN.save in the user
 * folder, and on the level results that GameManager.RegisterLevelData adds to the current player.
 * Most tests change state in memory, call Save, then LoadSlot, to show that the file holds the
 * values and not memory.
 */
using VerminSlayer2.models;

namespace Game.Tests;

/// <summary>Save slots, the old save's migration at the start, and the progress Save keeps (PlayerInfoManager, GameManager).</summary>
public sealed class ProgressTests : Started
{
    /// <summary>
    /// Read on every use, so after a new Start it gives whichever instance is current.
    /// </summary>
    private static PlayerInfoManager Player => PlayerInfoManager.Instance;

    [Fact]
    public void Slots_are_created_listed_loaded_and_deleted()
    {
        Start();
        Player.CreateNewSlot(2, DifficultyLevel.Hard);
        // CreateNewSlot writes the slot file at once, before any Save.
        Assert.True(File.Exists(UserPath("game-data-slot2.save")));
        Assert.True(Player.SlotExists(2));
        var slot = Player.GetGameSlotData(2);
        Assert.Equal((DifficultyLevel.Hard, 0, 0, 0), (slot.Difficulty, slot.PlayerLevel, slot.Coins, slot.StarsCollected));
        Assert.True(Player.HasAnySlotReachedDifficulty(DifficultyLevel.Hard));
        Assert.False(Player.HasAnySlotReachedDifficulty(DifficultyLevel.Nightmare));

        // A slot with no file starts afresh and writes nothing.
        Player.AddCoins(100);
        Player.LoadSlot(3);
        // The 100 coins added before the load are gone, so loading resets the in-memory state even
        // when there is no file to read.
        Assert.Equal((3, 0), (Player.CurrentSlotId, Player.Coins));
        Assert.False(Player.SlotExists(3));

        Player.DeleteSlot(2);
        Assert.False(File.Exists(UserPath("game-data-slot2.save")));
        Assert.Null(Player.GetGameSlotData(2));
        Assert.False(Player.HasAnySlotReachedDifficulty(DifficultyLevel.Hard));
    }

    [Fact]
    public void A_slot_id_outside_1_to_3_is_refused()
    {
        Start();
        Assert.Throws<ArgumentException>(() => Player.CreateNewSlot(4, DifficultyLevel.Easy));
        Assert.Throws<ArgumentException>(() => Player.LoadSlot(0));
        Assert.Throws<ArgumentException>(() => Player.DeleteSlot(4));
        // The refused LoadSlot(0) leaves slot 1 current, and the query methods answer false or
        // null for bad ids instead of throwing.
        Assert.Equal(1, Player.CurrentSlotId);
        Assert.False(Player.SlotExists(0));
        Assert.Null(Player.GetGameSlotData(4));
        // None of the refused calls wrote a save file.
        Assert.Empty(Directory.GetFiles(User, "*.save"));
    }

    [Fact]
    public void A_new_game_starts_with_an_empty_codex_after_another_slot_was_loaded()
    {
        Start();
        Player.CreateNewSlot(1, DifficultyLevel.Easy);
        Player.AddCapturedVermine(4);
        Player.AddCapturedVermine(6);
        Player.Save();
        Player.LoadSlot(1);
        // Capturing a vermine also marks it known, and both survive Save and LoadSlot.
        Assert.Equal(new[] { 4, 6 }, Player.VerminesKnown);

        Player.CreateNewSlot(2, DifficultyLevel.Easy);
        // A new slot must also clear the lists still held in memory from slot 1, not just start a
        // new file.
        Assert.Empty(Player.VerminesKnown);
        Assert.Empty(Player.CapturedVermines);
        Player.LoadSlot(2);
        Assert.Empty(Player.VerminesKnown);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void The_start_moves_the_old_save_into_slot_1_unless_slot_1_has_a_file(bool slot1Exists)
    {
        Start();
        Player.CreateNewSlot(1, DifficultyLevel.Hard);
        Player.AddCoins(250);
        Player.Save();
        // Renaming slot 1's file to game-data.save produces the old single save that the start
        // migrates.
        File.Move(UserPath("game-data-slot1.save"), UserPath("game-data.save"));
        if (slot1Exists) { Player.CreateNewSlot(1, DifficultyLevel.Easy); Player.AddCoins(7); Player.Save(); }

        Start();
        // Without a slot 1 file, the start moves the old save in, giving 250 coins on Hard and
        // removing game-data.save. With a slot 1 file, slot 1 loads as it was and the old file
        // stays.
        Assert.Equal(slot1Exists ? (7, DifficultyLevel.Easy) : (250, DifficultyLevel.Hard), (Player.Coins, Player.CurrentDifficulty));
        Assert.Equal(slot1Exists, File.Exists(UserPath("game-data.save")));
    }

    [Theory]
    [InlineData(49, 1)]
    [InlineData(50, 2)]
    [InlineData(80, 3)]
    public void Finishing_a_level_gives_stars_by_health_left_and_keeps_the_best(int hpLeft, int stars)
    {
        Start();
        Player.CreateNewSlot(1, DifficultyLevel.Normal);
        GameManager.Instance.CurrentLevel = 3;
        GameManager.Instance.RegisterLevelData(false, 100, GameManager.HpMax);
        Assert.Empty(Player.LevelsData); // a failed run stores nothing

        // Stars grow with health left: 49 gives 1, 50 gives 2 and 80 gives 3.
        GameManager.Instance.RegisterLevelData(true, hpLeft, GameManager.HpMax);
        // A later finish with no health left neither lowers the stars nor adds a second entry for
        // level 3.
        GameManager.Instance.RegisterLevelData(true, 0, GameManager.HpMax);
        var level = Assert.Single(Player.LevelsData);
        Assert.Equal((3, true, stars), (level.LevelId, level.IsFinished, level.StarsEarned));
    }

    [Fact]
    public void Progress_is_kept_by_Save_and_brought_back_by_LoadSlot()
    {
        Start();
        Player.CreateNewSlot(1, DifficultyLevel.Normal);
        Player.LevelUp();
        Player.AddCoins(300);
        Player.AddDiamonds(4);
        Assert.Equal(0, Player.ConsumeEnergy(80)); // energy never goes below 0
        Player.AddEnergy(30);
        Player.AddItemPart(0, 2); // a weapon owned gains parts
        Player.AddItemPart(5, 1); // a new one is added
        for (int i = 0; i < PlayerInfoManager.MaxCapturedPerType; i++) Assert.True(Player.AddCapturedVermine(1));
        Assert.False(Player.AddCapturedVermine(1)); // 10 of a kind at most
        Player.AddCapturedVermine(2);
        Assert.Equal(200, Player.SellCapturedVermines(1)); // 10 * 10 * (1 + 10/10)
        Assert.Equal(0, Player.SellCapturedVermines(1));
        GameManager.Instance.CurrentLevel = 0;
        GameManager.Instance.RegisterLevelData(true, 100, GameManager.HpMax);
        Player.Save();

        Player.AddCoins(1000);
        Player.LoadSlot(2);
        // Loading slot 2 first replaces what is in memory, so everything read after loading slot 1
        // again comes from its file. The 1000 coins added after Save are therefore lost.
        Player.LoadSlot(1);
        Assert.Equal((1, 300, 4, 30, 200), (Player.Level, Player.Coins, Player.Diamonds, Player.Energy, Player.ResearchCoins));
        Assert.Equal(new[] { (0, 3), (12, 1), (5, 1) }, Player.ItemsData.Select(w => (w.Id, w.PartCollected)));
        // Selling all of type 1 leaves its key at 0 instead of removing it.
        Assert.Equal(new Dictionary<int, int> { [1] = 0, [2] = 1 }, Player.CapturedVermines);
        Assert.Equal(new[] { 1, 2 }, Player.VerminesKnown);
        var slot = Player.GetGameSlotData(1);
        // The slot summary agrees with the loaded state; its 3 stars come from finishing level 0
        // with 100 health.
        Assert.Equal((1, 300, 3, 200), (slot.PlayerLevel, slot.Coins, slot.StarsCollected, slot.ResearchCoins));
    }
}
