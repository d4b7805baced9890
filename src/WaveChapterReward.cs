/// <summary>
/// Groups a wave chapter with the diamonds and coins tied to it.
/// </summary>
public class WaveChapterReward
{
    public WaveChapter WaveChapter { get; set; }
    public int Diamonds { get; set; }
    public int Coins { get; set; }

}
