/*
 * Holds one plan upgrade: the old and new plan, new price, who upgraded, when it happened as text,
 * and the sold-to party.
 */
namespace ExcelTest.Models;

public class UpgradeHistory
{
    public int UpgradeId { get; set; }
    public string OldPlan { get; set; }
    public string NewPlan { get; set; }
    public float NewPrice { get; set; }
    public string UpgradeBy { get; set; }
    public string UpgradeDate { get; set; }
    public string SoldToParty { get; set; }
}
