/// <summary>
/// Plain data holder for one achievement: its text, a variable and goal kept as strings, and three
/// reward amounts.
/// </summary>
public class AchivementData
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Variable { get; set; }
    public string Goal { get; set; }
    public int CoinsReward { get; set; }
    public int DiamondsReward { get; set; }
    public int EnergyReward { get; set; }
}
