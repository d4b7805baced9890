/*
 * Plain data for one save slot: difficulty, player level, and coin, star and research-coin totals.
 */
namespace VerminSlayer2.models;

public class GameSlotData
{
    public int SlotId { get; set; }
    public DifficultyLevel Difficulty { get; set; }
    public int PlayerLevel { get; set; }
    public int Coins { get; set; }
    public int StarsCollected { get; set; }
    public int ResearchCoins { get; set; }
}
