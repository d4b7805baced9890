/// <summary>
/// Plain data holder for one level: its text fields, tile map, waves and weapon reward.
/// </summary>
public class LevelData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string TileMap { get; set; }
    public WavesData WavesData { get; set; }
    public string Description { get; set; }
    public int WeaponReward { get; set; }
}
