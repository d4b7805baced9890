/*
 * Holds a level's parsed wave chapters, its diamond and coin rewards and the wave timer;
 * LevelRepository fills these from CSV columns 6, 3, 4 and 5.
 */
using System.Collections;
using System.Collections.Generic;

public class WavesData
{
    public IEnumerable<WaveChapter> WaveChapters { get; set; }
    public int DiamondReward { get; set; }
    public int CoinReward { get; set; }
    public float WaveTimer { get; set; } = 30; // seconds between waves

    /// <summary>
    /// The parameter order is diamond reward, then coin reward, then timer, matching the CSV column
    /// order used in LevelRepository. The timer argument always replaces the 30-second default.
    /// </summary>
    public WavesData(IEnumerable<WaveChapter> waveChapters, int diamondReward, int coinReward, float waveTimer)
    {
        DiamondReward = diamondReward;
        CoinReward = coinReward;
        WaveTimer = waveTimer;
        WaveChapters = waveChapters;
    }
}
