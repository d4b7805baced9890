/*
 * Property bag for one vermin type's base stats as read from CSV; Load copies these onto the node
 * after scaling HpMax and Speed by difficulty.
 */
using Godot;

public class VermineStats
{
    public int Id { get; set; }
    public string VermineName { get; set; }
    public int HpMax { get; set; }
    public float Speed { get; set; }
    public float Toxicity { get; set; }
    public int ResBurning { get; set; }
    public int ResLighting { get; set; }
    public int ResDefencive { get; set; }
    public int ResControl { get; set; }
    public int ResToxic { get; set; }
    public int ResExplosive { get; set; }
    public int ResSlashing { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// 109 is used when the CSV height column is empty or not a number.
    /// </summary>
    public float HealthBarHeight { get; set; } = 109f;
}
