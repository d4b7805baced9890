/*
 * Pairs a parsed order row with its errors; an empty Messages marks it valid.
 */
namespace ExcelTest.Models;

public class OrderHistoryResult
{
    public OrderHistory OrderHistory { get; set; }
    public string Messages { get; set; }
}
