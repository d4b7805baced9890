/// <summary>
/// Progress on one level; it counts as first-time finished only when it is finished and has at
/// least one star.
/// </summary>
public class PlayerLevelData
{
    public int LevelId { get; set; }
    public bool IsFinished { get; set; }
    public int StarsEarned { get; set; }

    public bool IsFirstTimeFinished()
    {
        return IsFinished && StarsEarned > 0;
    }
}
