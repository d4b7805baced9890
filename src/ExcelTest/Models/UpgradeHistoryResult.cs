/*
 * Pairs an upgrade record with message text, in the same shape as the order and payment results.
 */
namespace ExcelTest.Models;

public class UpgradeHistoryResult
{
    public string Messages { get; set; }
    public UpgradeHistory UpgradeHistory { get; set; }
}
