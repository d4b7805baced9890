/*
 * Holds the upgrade level of five equipment stats, each starting at 0, with MaxLevel as a shared
 * constant of 5.
 */
using System.Text.Json.Serialization;

public class EquipmentData
{
    public int DefenceLevel { get; set; } = 0;
    public int SpeedLevel { get; set; } = 0;
    public int ZoomLevel { get; set; } = 0;
    public int HpLevel { get; set; } = 0;
    public int DamagesLevel { get; set; } = 0;
    public const int MaxLevel = 5;

    public EquipmentData() { }

    /// <summary>
    /// Each level is an int and is copied into a new object, so changing the clone never alters
    /// this instance.
    /// </summary>
    public EquipmentData Clone()
    {
        return new EquipmentData
        {
            DefenceLevel = this.DefenceLevel,
            SpeedLevel = this.SpeedLevel,
            ZoomLevel = this.ZoomLevel,
            HpLevel = this.HpLevel,
            DamagesLevel = this.DamagesLevel,
        };
    }
}
